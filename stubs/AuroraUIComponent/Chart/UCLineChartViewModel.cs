// Stand-in for the control library's line chart view model (AuroraUIComponent.Chart.UCLineChartViewModel): the
// points shown, in the order added.
using System.Collections.ObjectModel;
using System.Windows;

namespace AuroraUIComponent.Chart
{
    public class UCLineChartViewModel
    {
        public ObservableCollection<Point> Points { get; } = new ObservableCollection<Point>();
    }
}
