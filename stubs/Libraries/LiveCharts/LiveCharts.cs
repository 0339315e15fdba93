// Stand-in for LiveCharts 0.9 (LiveCharts, LiveCharts.Defaults, LiveCharts.Wpf): series collections of titled
// line series over observable points, and a chart control that draws them as polylines.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: System.Windows.Markup.XmlnsDefinition("http://lvcharts.net/wpf", "LiveCharts.Wpf")]

namespace LiveCharts
{
    public interface IChartValues
    {
        System.Collections.IEnumerable Points { get; }
    }

    public interface ISeries
    {
        string Title { get; set; }
        IChartValues Values { get; set; }
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public System.Collections.IEnumerable Points => this;
    }

    public class SeriesCollection : ObservableCollection<ISeries> { }
}

namespace LiveCharts.Defaults
{
    public class ObservablePoint
    {
        public ObservablePoint() { }

        public ObservablePoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeries
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
    }

    // Draws each series' points as one polyline, x and y scaled into the control's size over their joint range.
    public class CartesianChart : Canvas
    {
        /// <summary>
        /// Redraws only when Series is replaced or the control resizes; adding points to a bound
        /// collection leaves the plot unchanged, unlike LiveCharts.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
            new PropertyMetadata(null, (d, e) => ((CartesianChart)d).Redraw()));

        public CartesianChart()
        {
            SizeChanged += (s, e) => Redraw();
        }

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        private void Redraw()
        {
            Children.Clear();
            // Only ObservablePoint values are drawn; plain-number series, which LiveCharts plots
            // against their index, are skipped.
            var all = (Series ?? new SeriesCollection()).Select(s => s.Values?.Points.OfType<Defaults.ObservablePoint>().ToList()).Where(p => p != null && p.Count > 0).ToList();
            if (all.Count == 0)
                return;
            double minX = all.Min(p => p.Min(q => q.X)), maxX = all.Max(p => p.Max(q => q.X));
            double minY = all.Min(p => p.Min(q => q.Y)), maxY = all.Max(p => p.Max(q => q.Y));
            double w = maxX > minX ? ActualWidth / (maxX - minX) : 0, h = maxY > minY ? ActualHeight / (maxY - minY) : 0;
            foreach (var points in all)
            {
                // One fixed stroke for every series, with no axes, legend or point markers.
                var line = new Polyline { Stroke = Brushes.SteelBlue, StrokeThickness = 1 };
                foreach (var p in points)
                    line.Points.Add(new Point((p.X - minX) * w, ActualHeight - (p.Y - minY) * h));
                Children.Add(line);
            }
        }
    }
}
