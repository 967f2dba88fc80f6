/*
 * Shows a window whose text box holds the whole text of the help file named when it is created.
 */
using System.IO;
using System.Windows;

namespace BrineRen.Modal_Windows
{
    /// <summary>
    /// Interaction logic for AboutAirtecWindow.xaml
    /// </summary>
    public partial class AboutAirtecWindow : Window
    {
        public AboutAirtecWindow(string helpFilename)
        {
            InitializeComponent();
            helpAbout.Text = File.ReadAllText(helpFilename);
        }
    }
}
