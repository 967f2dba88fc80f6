// Stand-in for DevExpress.Xpf.Editors (DevExpress WPF 13.1), which no registry here serves.
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Shows the ImageSource set through its SourceProperty
    /// </summary>
    public class ImageEdit : Image { }
}
