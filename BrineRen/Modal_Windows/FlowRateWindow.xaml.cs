/*
 * Asks for a flow rate. The OK and Cancel buttons only raise OK_Clicked or Cancel_Clicked and
 * never close the window, and the entered text is read back through strFlowRate.
 */
using System;
using System.Windows;

namespace BrineRen.Modal_Windows
{
    /// <summary>
    /// Interaction logic for FlowRateWindow.xaml
    /// </summary>
    public partial class FlowRateWindow : Window
    {
        public event EventHandler OK_Clicked;
        public event EventHandler Cancel_Clicked;

        public FlowRateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The flow rate as entered
        /// </summary>
        public string strFlowRate
        {
            // The text is returned exactly as typed, with no parsing or check.
            get { return txtFlowRate.Text; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            OK_Clicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel_Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
