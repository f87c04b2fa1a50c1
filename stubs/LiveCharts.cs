// Stand-in for the LiveCharts 0.9 charting library for WPF and its Geared add-on, which no package
// registry serves here. It holds only what MainViewModel calls: the series keep their points, and
// CartesianChart.Update works out each axis's actual range from the visible series drawn on it.
// It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>
    /// A point of a series, as handed to a label formatter.
    /// </summary>
    public class ChartPoint
    {
        public double Y { get; set; }
    }

    /// <summary>
    /// The series of a chart, whose points are all read through the mapper it was built with.
    /// </summary>
    public class SeriesCollection : Collection<LineSeries>
    {
        public SeriesCollection(CartesianMapper configuration)
        {
            Configuration = configuration;
        }

        public CartesianMapper Configuration { get; private set; }
    }
}

namespace LiveCharts.Configurations
{
    public abstract class CartesianMapper
    {
        internal abstract double XOf(object point);
        internal abstract double YOf(object point);
    }

    /// <summary>
    /// Reads the X and Y of a point of type T.
    /// </summary>
    public class CartesianMapper<T> : CartesianMapper
    {
        private Func<T, double> x;
        private Func<T, double> y;

        public CartesianMapper<T> X(Func<T, double> mapping)
        {
            x = mapping;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> mapping)
        {
            y = mapping;
            return this;
        }

        internal override double XOf(object point)
        {
            return x((T)point);
        }

        internal override double YOf(object point)
        {
            return y((T)point);
        }
    }

    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }
}

namespace LiveCharts.Wpf
{
    public static class DefaultGeometries
    {
        public static readonly Geometry None = null;
        public static readonly Geometry Square = new RectangleGeometry(new Rect(0, 0, 1, 1));
    }

    public class LineSeries
    {
        public string Title { get; set; }
        public IList Values { get; set; }
        public Geometry PointGeometry { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public DoubleCollection StrokeDashArray { get; set; }
        public double LineSmoothness { get; set; }
        public Func<ChartPoint, string> LabelPoint { get; set; }
        public int ScalesYAt { get; set; }
        public Visibility Visibility { get; set; }
    }

    /// <summary>
    /// An axis: NaN limits follow the data, other limits are kept as set.
    /// </summary>
    public class Axis
    {
        public string Title { get; set; }
        public double MinValue { get; set; } = double.NaN;
        public double MaxValue { get; set; } = double.NaN;
        public double ActualMinValue { get; private set; }
        public double ActualMaxValue { get; private set; }
        public bool ShowLabels { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsMerged { get; set; }
        public Visibility Visibility { get; set; }

        internal void Fit(IEnumerable<double> values)
        {
            List<double> points = values.Where(v => !double.IsNaN(v)).ToList();
            ActualMinValue = !double.IsNaN(MinValue) ? MinValue : points.Count > 0 ? points.Min() : 0;
            ActualMaxValue = !double.IsNaN(MaxValue) ? MaxValue : points.Count > 0 ? points.Max() : 1;
        }
    }

    /// <summary>
    /// The chart control: it holds the axes and the series, and draws nothing.
    /// </summary>
    public class CartesianChart : FrameworkElement
    {
        public List<Axis> AxisX { get; } = new List<Axis>();
        public List<Axis> AxisY { get; } = new List<Axis>();
        public SeriesCollection Series { get; set; }

        public void Update(bool restartAnimations, bool force)
        {
            List<LineSeries> visible = Series.Where(s => s.Visibility == Visibility.Visible).ToList();
            foreach (Axis axis in AxisX)
                axis.Fit(visible.SelectMany(s => s.Values.Cast<object>()).Select(Series.Configuration.XOf));
            for (int i = 0; i < AxisY.Count; i++)
                AxisY[i].Fit(visible.Where(s => s.ScalesYAt == i).SelectMany(s => s.Values.Cast<object>()).Select(Series.Configuration.YOf));
        }
    }
}

namespace LiveCharts.Geared
{
    public class GLineSeries : LineSeries
    {
    }

    public class GearedValues<T> : List<T>
    {
    }
}
