// STAND-IN for the LiveCharts 0.9 WPF series and axis types (package not served on NuGet).
// Plain holders of what the dashboard sets; CartesianChart shows them.
using System.Collections.Generic;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf
{
    public class StackedColumnSeries : ISeriesView
    {
        public string Title { get; set; }
        public ChartValues<double> Values { get; set; }
        public bool DataLabels { get; set; }
        public StackMode StackMode { get; set; }
    }

    public class LineSeries : ISeriesView
    {
        public string Title { get; set; }
        public ChartValues<double> Values { get; set; }
        public bool DataLabels { get; set; }
    }

    public class Axis
    {
        public IList<string> Labels { get; set; }
    }
}
