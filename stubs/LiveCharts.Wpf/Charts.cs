// Stand-in for the LiveCharts and LiveCharts.Wpf libraries (not served by any registry here):
// only the types SelviViaApp uses. It holds the values and draws them simply; it is no
// rebuilt renderer (no animation, tooltips or legends).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts
{
    public enum LegendLocation { None, Top, Bottom, Left, Right }

    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> values) : base(values) { }
    }

    public class SeriesCollection : ObservableCollection<Definitions.Series.ISeriesView> { }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
        string Title { get; set; }
        IList Values { get; }
    }
}

namespace LiveCharts.Definitions.Charts
{
    public interface IChartView
    {
        SeriesCollection Series { get; set; }
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>Valor observable de un punto (tipo del espacio de nombres Defaults).</summary>
    public class ObservableValue
    {
        /// <summary>
        /// Value raises no change notice in this stub, unlike the LiveCharts ObservableValue, which
        /// notifies so the chart redraws.
        /// </summary>
        public double Value { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    using LiveCharts.Definitions.Charts;
    using LiveCharts.Definitions.Series;

    public abstract class Series : FrameworkElement, ISeriesView
    {
        public string Title { get; set; }
        public IList Values { get; set; }
        public Brush Fill { get; set; }
        public double StrokeThickness { get; set; }
        internal IEnumerable<double> Numbers =>
            (Values ?? new ArrayList()).Cast<object>().Select(v => v is Defaults.ObservableValue o ? o.Value : Convert.ToDouble(v, CultureInfo.InvariantCulture));
    }

    public class PieSeries : Series { }

    public class ColumnSeries : Series { }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(
            "Labels", typeof(IList<string>), typeof(Axis), new PropertyMetadata(null, (d, e) => ((Axis)d).Owner?.InvalidateVisual()));

        internal Chart Owner { get; set; }

        public IList<string> Labels
        {
            get => (IList<string>)GetValue(LabelsProperty);
            set => SetValue(LabelsProperty, value);
        }

        public string Title { get; set; }
    }

    public class AxesCollection : List<Axis> { }

    public abstract class Chart : FrameworkElement, IChartView
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            "Series", typeof(SeriesCollection), typeof(Chart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSeriesChanged));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>
        /// These three are only stored and never read, so no legend or tooltip ever appears, unlike
        /// LiveCharts, which draws them.
        /// </summary>
        public LegendLocation LegendLocation { get; set; }
        public bool Hoverable { get; set; }
        public object DataTooltip { get; set; }

        protected static readonly Brush[] Palette =
            { Brushes.SteelBlue, Brushes.IndianRed, Brushes.Goldenrod, Brushes.SeaGreen, Brushes.SlateGray };

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            // Only adding or removing whole series triggers a redraw; changes inside a series'
            // Values are not watched, unlike LiveCharts, which updates when a ChartValues
            // collection changes.
            if (e.OldValue is INotifyCollectionChanged oldList) oldList.CollectionChanged -= chart.Redraw;
            if (e.NewValue is INotifyCollectionChanged newList) newList.CollectionChanged += chart.Redraw;
        }

        private void Redraw(object sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

        protected IEnumerable<Series> Drawn => (Series ?? new SeriesCollection()).OfType<Series>();

        protected FormattedText Label(string text) =>
            new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 10, Brushes.DimGray, 1.0);
    }

    /// <summary>Anillo: cada serie es un sector proporcional a la suma de sus valores.</summary>
    public class PieChart : Chart
    {
        public double InnerRadius { get; set; }

        protected override void OnRender(DrawingContext dc)
        {
            var slices = Drawn.Select(s => new { s.Fill, Value = s.Numbers.Sum() }).Where(s => s.Value > 0).ToList();
            double total = slices.Sum(s => s.Value);
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            if (total <= 0 || radius <= 0) return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double inner = Math.Min(InnerRadius, radius * 0.9), angle = -Math.PI / 2;
            for (int i = 0; i < slices.Count; i++)
            {
                double sweep = 2 * Math.PI * slices[i].Value / total;
                var pen = new Pen(slices[i].Fill ?? Palette[i % Palette.Length], radius - inner);
                double r = (radius + inner) / 2;
                if (sweep >= 2 * Math.PI - 1e-9)
                {
                    dc.DrawEllipse(null, pen, center, r, r);
                }
                else
                {
                    var geometry = new StreamGeometry();
                    using (var ctx = geometry.Open())
                    {
                        ctx.BeginFigure(new Point(center.X + r * Math.Cos(angle), center.Y + r * Math.Sin(angle)), false, false);
                        ctx.ArcTo(new Point(center.X + r * Math.Cos(angle + sweep), center.Y + r * Math.Sin(angle + sweep)),
                            new Size(r, r), 0, sweep > Math.PI, SweepDirection.Clockwise, true, false);
                    }
                    dc.DrawGeometry(null, pen, geometry);
                }
                angle += sweep;
            }
        }
    }

    /// <summary>Columnas escaladas al mayor valor, con las etiquetas del primer eje X debajo.</summary>
    public class CartesianChart : Chart
    {
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();

        public CartesianChart()
        {
            // Los ejes no están en el árbol visual: reciben el DataContext del gráfico para sus bindings.
            DataContextChanged += (s, e) =>
            {
                foreach (var axis in AxisX.Concat(AxisY))
                {
                    axis.Owner = this;
                    axis.DataContext = e.NewValue;
                }
            };
        }

        protected override void OnRender(DrawingContext dc)
        {
            var series = Drawn.ToList();
            var values = series.Select(s => s.Numbers.ToList()).ToList();
            int count = values.Select(v => v.Count).DefaultIfEmpty(0).Max();
            double max = values.SelectMany(v => v).DefaultIfEmpty(0).Max();
            if (count == 0 || max <= 0 || ActualWidth <= 0) return;
            // Axis titles and the whole AxisY collection are never drawn, so the columns have no Y
            // scale, unlike LiveCharts, which renders both axes with their titles and labels.
            var labels = AxisX.FirstOrDefault()?.Labels;
            double plotHeight = Math.Max(0, ActualHeight - 16), slot = ActualWidth / count;
            double width = slot * 0.8 / series.Count;
            for (int s = 0; s < series.Count; s++)
            {
                var fill = series[s].Fill ?? Palette[s % Palette.Length];
                for (int i = 0; i < values[s].Count; i++)
                {
                    double h = plotHeight * Math.Max(0, values[s][i]) / max;
                    dc.DrawRectangle(fill, null, new Rect(i * slot + slot * 0.1 + s * width, plotHeight - h, width, h));
                }
            }
            for (int i = 0; labels != null && i < Math.Min(count, labels.Count); i++)
                dc.DrawText(Label(labels[i]), new Point(i * slot + 2, plotHeight + 2));
        }
    }
}
