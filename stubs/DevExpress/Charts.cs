// Stand-in for DevExpress.Xpf.Charts (DevExpress WPF 13.1), which no registry here serves.
// A stand-in for a renderer: it keeps the diagram, its series and their points, and draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// The chart: holds the diagram, the legend and the titles
    /// </summary>
    public class ChartControl : Control
    {
        public XYDiagram2D Diagram { get; set; }
        public Legend Legend { get; set; }
        public Collection<Title> Titles { get; } = new Collection<Title>();
    }

    public class Legend : Control { }

    public class Title : ContentControl
    {
        public Dock Dock { get; set; }
    }

    public class Pane : Control { }

    /// <summary>
    /// An XY diagram: its pane, its Y axis and the series plotted on it
    /// </summary>
    public class XYDiagram2D
    {
        public Pane DefaultPane { get; set; }
        public AxisY2D AxisY { get; set; }
        public Collection<LineSeries2D> Series { get; } = new Collection<LineSeries2D>();
    }

    public class AxisY2D
    {
        public AxisRange Range { get; set; }
    }

    public class AxisRange
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }

    /// <summary>
    /// Only Auto exists here; DevExpress also defines Qualitative, Numerical and DateTime.
    /// </summary>
    public enum ScaleType { Auto }

    /// <summary>
    /// A line of points, shown in the legend under its display name
    /// </summary>
    public class LineSeries2D
    {
        public string DisplayName { get; set; }
        public bool CrosshairEnabled { get; set; }
        public bool CrosshairLabelVisibility { get; set; }
        public ScaleType ArgumentScaleType { get; set; }
        public Collection<SeriesPoint> Points { get; } = new Collection<SeriesPoint>();

        // Nothing is drawn, so there is no redrawing to hold back while points change
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class SeriesPoint
    {
        public SeriesPoint(string argument, double value)
        {
            Argument = argument;
            Value = value;
        }

        public string Argument { get; }
        public double Value { get; }
    }
}
