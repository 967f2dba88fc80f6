// Stand-in for DevExpress.Xpf.Printing (DevExpress WPF 13.1), which no registry here serves.
// It previews the details in a plain window and prints them with WPF's PrintDialog.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Printing
{
    public class CreateAreaEventArgs : EventArgs
    {
        public object Data { get; set; }
    }

    public class PrintingSystem
    {
        public Document Document { get; } = new Document();
    }

    public class Document
    {
        /// <summary>
        /// Only stored here and never read, unlike DevExpress, which scales the document to fit
        /// this many pages across.
        /// </summary>
        public int AutoFitToPagesWidth { get; set; }
    }

    /// <summary>
    /// A document of DetailCount details: each one's Data is set by CreateDetail and shown through DetailTemplate
    /// </summary>
    public class SimpleLink
    {
        private List<object> lstDetails = new List<object>();

        public int DetailCount { get; set; }
        public DataTemplate DetailTemplate { get; set; }
        public bool Landscape { get; set; }
        /// <summary>
        /// Print and the preview never read these margins, unlike DevExpress, which applies them to
        /// the page.
        /// </summary>
        public Margins Margins { get; } = new Margins();
        public PrintingSystem PrintingSystem { get; } = new PrintingSystem();

        public event EventHandler<CreateAreaEventArgs> CreateDetail;

        /// <summary>
        /// buildPagesInBackground is ignored and every detail is built at once, whereas DevExpress
        /// builds the pages in the background when it is true.
        /// </summary>
        public void CreateDocument(bool buildPagesInBackground)
        {
            lstDetails.Clear();
            for (int i = 0; i < DetailCount; i++)
            {
                CreateAreaEventArgs objArgs = new CreateAreaEventArgs();
                CreateDetail?.Invoke(this, objArgs);
                lstDetails.Add(objArgs.Data);
            }
        }

        public void ShowPrintPreviewDialog(Window owner)
        {
            Button btnPrint = new Button { Content = "Print", Width = 80, Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left };
            btnPrint.Click += (s, e) => Print();

            StackPanel stackPages = new StackPanel();
            foreach (object objData in lstDetails)
            {
                stackPages.Children.Add(CreateDetailElement(objData));
            }

            DockPanel dockPreview = new DockPanel();
            DockPanel.SetDock(btnPrint, Dock.Top);
            dockPreview.Children.Add(btnPrint);
            dockPreview.Children.Add(new ScrollViewer { Content = stackPages });

            Window objPreview = new Window { Title = "Print Preview", Owner = owner, Width = 900, Height = 700, Content = dockPreview };
            objPreview.ShowDialog();
        }

        public void Print()
        {
            PrintDialog objPrintDialog = new PrintDialog();
            objPrintDialog.PrintTicket.PageOrientation = Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            if (objPrintDialog.ShowDialog() != true)
            {
                return;
            }

            foreach (object objData in lstDetails)
            {
                FrameworkElement objDetail = CreateDetailElement(objData);
                objDetail.Measure(new Size(objPrintDialog.PrintableAreaWidth, objPrintDialog.PrintableAreaHeight));
                objDetail.Arrange(new Rect(objDetail.DesiredSize));
                objPrintDialog.PrintVisual(objDetail, "BrineRen");
            }
        }

        private FrameworkElement CreateDetailElement(object objData)
        {
            FrameworkElement objDetail = (FrameworkElement)DetailTemplate.LoadContent();
            objDetail.DataContext = new { Content = objData };
            return objDetail;
        }
    }
}
