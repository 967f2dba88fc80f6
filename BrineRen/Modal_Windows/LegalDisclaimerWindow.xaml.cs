using System.Windows;

namespace BrineRen.Modal_Windows
{
    /// <summary>
    /// Interaction logic for LegalDisclaimerWindow.xaml
    /// </summary>
    public partial class LegalDisclaimerWindow : Window
    {
        public LegalDisclaimerWindow()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
