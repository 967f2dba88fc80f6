/*
 * Lets the user pick one recording session from a grid. Save raises Save_Clicked with the grid's
 * selected row index, Cancel raises Cancel_Clicked, and neither handler closes the window.
 */
using System;
using System.Windows;

namespace BrineRen.Modal_Windows
{
    /// <summary>
    /// Interaction logic for MultipleSessionPopUpWindow.xaml
    /// </summary>
    public partial class MultipleSessionPopUpWindow : Window
    {
        public event EventHandler<RecordingSessionArgs> Save_Clicked;
        public event EventHandler Cancel_Clicked;

        public MultipleSessionPopUpWindow()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, SelectedIndex is -1 and is passed on unchanged.
            Save_Clicked?.Invoke(this, new RecordingSessionArgs() { iSelectedIndex = sessionGrid.SelectedIndex });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel_Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
