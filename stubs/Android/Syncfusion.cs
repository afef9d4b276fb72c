// Stand-in for Syncfusion's chart (Com.Syncfusion.Charts): the chart keeps its axes, series, annotations and
// behaviours; the host prints the series' points (read through the binding paths), the lines and the axes, and
// selects a data point for a user's tap.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Com.Syncfusion.Charts
{
    public enum Visibility { Visible, Gone }

    public enum ZoomMode { X }

    public class ChartLegend : Java.Lang.Object
    {
        public Visibility Visibility { get; set; } = Visibility.Gone;
    }

    public class ChartAxisTitle : Java.Lang.Object
    {
        public string Text { get; set; }
    }

    public class ChartAxisLabelStyle : Java.Lang.Object
    {
        public string LabelFormat { get; set; }
    }

    public abstract class ChartAxis : Java.Lang.Object
    {
        public ChartAxisTitle Title { get; } = new ChartAxisTitle();
        public ChartAxisLabelStyle LabelStyle { get; } = new ChartAxisLabelStyle();
        public double CrossesAt { get; set; }
    }

    public abstract class RangeAxisBase : ChartAxis
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Interval { get; set; }
    }

    public class NumericalAxis : RangeAxisBase { }

    public class LogarithmicAxis : RangeAxisBase { }

    public abstract class ChartBehavior : Java.Lang.Object { }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }
        public bool DoubleTapEnabled { get; set; }
    }

    public abstract class ChartAnnotation : Java.Lang.Object { }

    public class LineAnnotation : ChartAnnotation
    {
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
        public Color StrokeColor { get; set; }
        public DashPathEffect StrokeDashArray { get; set; }
    }

    public abstract class ChartSeries : Java.Lang.Object
    {
        public string Label { get; set; }
        public bool DataPointSelectionEnabled { get; set; }
        public object ItemsSource { get; set; }
        public Color Color { get; set; }
    }

    public class AreaSeries : ChartSeries
    {
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }

        internal IEnumerable<(double X, double Y)> Points()
            => (ItemsSource as IEnumerable)?.Cast<object>().Select(p => (Read(p, XBindingPath), Read(p, YBindingPath))) ?? Enumerable.Empty<(double, double)>();

        private static double Read(object point, string path) => Convert.ToDouble(point.GetType().GetProperty(path).GetValue(point), CultureInfo.InvariantCulture);
    }

    public class ChartSelectionEvent : Java.Lang.Object
    {
        internal ChartSelectionEvent(ChartSeries series, int index)
        {
            SelectedSeries = series;
            SelectedDataPointIndex = index;
        }

        public ChartSeries SelectedSeries { get; }
        public int SelectedDataPointIndex { get; }
    }

    /// <summary>
    /// Unlike Syncfusion's chart, this one draws nothing and handles no touches. Its axes, series,
    /// annotations and behaviours are only stored, and SelectionChanged is raised only through
    /// SelectPoint.
    /// </summary>
    public class SfChart : FrameLayout
    {
        public SfChart(Context context) : base(context) { }

        public ChartLegend Legend { get; } = new ChartLegend();
        public ChartAxis PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }
        public List<ChartSeries> Series { get; } = new List<ChartSeries>();
        public List<ChartAnnotation> Annotations { get; } = new List<ChartAnnotation>();
        public List<ChartBehavior> Behaviors { get; } = new List<ChartBehavior>();

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public class SelectionChangedEventArgs : EventArgs
        {
            internal SelectionChangedEventArgs(ChartSelectionEvent p1) { P1 = p1; }

            public ChartSelectionEvent P1 { get; }
        }

        /// <summary>A tap on data point N of the series that allows selection.</summary>
        internal void SelectPoint(int index)
        {
            var series = Series.FirstOrDefault(s => s.DataPointSelectionEnabled) ?? throw new InvalidOperationException("no series allows selection");
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new ChartSelectionEvent(series, index)));
        }

        internal string Describe()
        {
            var text = new StringBuilder();
            foreach (var series in Series.OfType<AreaSeries>())
            {
                var points = series.Points().ToList();
                text.Append($" {series.Label}: {points.Count} points");
                if (points.Count > 0)
                {
                    var top = points.OrderByDescending(p => p.Y).First();
                    text.Append(FormattableString.Invariant($", highest {top.Y:0.###} at {top.X:0.###} Hz"));
                }
            }
            if (PrimaryAxis != null && SecondaryAxis != null)
                text.Append(FormattableString.Invariant($"; axes \"{PrimaryAxis.Title.Text}\", \"{SecondaryAxis.Title.Text}\" {SecondaryAxis.Minimum:0.###} to {SecondaryAxis.Maximum:0.###}"));
            var lines = Annotations.OfType<LineAnnotation>().Select(a => FormattableString.Invariant($"{a.X1:0.###} Hz {a.StrokeColor}{(a.StrokeDashArray != null ? " dashed" : "")}")).ToList();
            text.Append(lines.Count == 0 ? "; no lines" : "; lines at " + string.Join(", ", lines));
            return text.ToString();
        }
    }
}
