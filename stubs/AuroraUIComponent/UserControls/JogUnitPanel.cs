// Stand-in for the host control library's jog speed panel (AuroraUIComponent.UserControls.JogUnitPanel): three speed
// choices (low, mid, high) and a step; JogVelocity gives the speed chosen.
using System.Windows.Controls;

namespace AuroraUIComponent.UserControls
{
    public partial class JogUnitPanel : UserControl
    {
        private readonly RadioButton _low = new RadioButton { Content = "Low" };
        private readonly RadioButton _mid = new RadioButton { Content = "Mid", IsChecked = true };
        private readonly RadioButton _high = new RadioButton { Content = "High" };
        private readonly TextBox _step = new TextBox { MinWidth = 60 };

        public JogUnitPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_low);
            panel.Children.Add(_mid);
            panel.Children.Add(_high);
            panel.Children.Add(new TextBlock { Text = " Step " });
            panel.Children.Add(_step);
            Content = panel;
        }

        public double LowVelocity { get; set; }
        public double MidVelocity { get; set; }
        public double HighVelocity { get; set; }

        public double JogStep
        {
            get => double.TryParse(_step.Text, out double v) ? v : 0;
            set => _step.Text = value.ToString();
        }

        public double JogVelocity => _low.IsChecked == true ? LowVelocity : _high.IsChecked == true ? HighVelocity : MidVelocity;
    }
}
