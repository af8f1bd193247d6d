// STAND-IN for the LiveCharts 0.9 core types (package not served on NuGet). Only what the
// dashboard (view_performance) uses: series and axis collections, the values of a series and
// the point handed to DataClick.
using System.Collections.Generic;
using LiveCharts.Definitions.Series;
using LiveCharts.Wpf;

namespace LiveCharts
{
    public class SeriesCollection : List<ISeriesView>
    {
    }

    public class ChartValues<T> : List<T>
    {
    }

    public class AxesCollection : List<Axis>
    {
    }

    /// <summary>
    /// The clicked point: Key is its index on the X axis.
    /// </summary>
    public class ChartPoint
    {
        public int Key { get; set; }
    }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
        string Title { get; }
        ChartValues<double> Values { get; }
    }
}

namespace LiveCharts.Configurations
{
    public enum StackMode
    {
        Values
    }

    public enum LegendLocation
    {
        None,
        Top
    }
}

namespace LiveCharts.Events
{
    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);
}
