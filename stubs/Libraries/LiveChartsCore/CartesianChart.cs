// Stand-in for LiveChartsCore.SkiaSharpView.WPF's chart control (LiveChartsCore.SkiaSharpView.WPF.CartesianChart): keeps
// the series, axes and legend paint bound to it and draws each series' observable points as one polyline, scaled into
// the control over their joint range.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using LiveChartsCore;
using LiveChartsCore.Defaults;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    public class CartesianChart : Canvas
    {
        /// <summary>
        /// Redraws only on a new Series or a resize, not when bound points change as in
        /// LiveChartsCore.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart), new PropertyMetadata(null, (d, e) => ((CartesianChart)d).Redraw()));
        /// <summary>
        /// Axes and legend paint are stored but never drawn.
        /// </summary>
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(nameof(XAxes), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(nameof(YAxes), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly DependencyProperty LegendTextPaintProperty = DependencyProperty.Register(nameof(LegendTextPaint), typeof(object), typeof(CartesianChart));

        public CartesianChart()
        {
            SizeChanged += (s, e) => Redraw();
        }

        public IEnumerable<ISeries> Series { get => (IEnumerable<ISeries>)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public IEnumerable XAxes { get => (IEnumerable)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
        public IEnumerable YAxes { get => (IEnumerable)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
        public object LegendTextPaint { get => GetValue(LegendTextPaintProperty); set => SetValue(LegendTextPaintProperty, value); }

        private void Redraw()
        {
            Children.Clear();
            // Points with a null coordinate are dropped and the line joins across them, where
            // LiveChartsCore leaves a gap.
            var all = (Series ?? Enumerable.Empty<ISeries>())
                .Select(s => (s.Values as IEnumerable)?.OfType<ObservablePoint>().Where(p => p.X.HasValue && p.Y.HasValue).ToList())
                .Where(p => p != null && p.Count > 0).ToList();
            if (all.Count == 0)
                return;
            double minX = all.Min(p => p.Min(q => q.X.Value)), maxX = all.Max(p => p.Max(q => q.X.Value));
            double minY = all.Min(p => p.Min(q => q.Y.Value)), maxY = all.Max(p => p.Max(q => q.Y.Value));
            double w = maxX > minX ? ActualWidth / (maxX - minX) : 0, h = maxY > minY ? ActualHeight / (maxY - minY) : 0;
            foreach (var points in all)
            {
                var line = new Polyline { Stroke = Brushes.SteelBlue, StrokeThickness = 1 };
                foreach (var p in points)
                    line.Points.Add(new Point((p.X.Value - minX) * w, ActualHeight - (p.Y.Value - minY) * h));
                Children.Add(line);
            }
        }
    }
}
