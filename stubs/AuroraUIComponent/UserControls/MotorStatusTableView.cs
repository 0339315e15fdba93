// Stand-in for the host control library's motor table (AuroraUIComponent.UserControls.MotorStatusTableView): one row
// per motor axis of the host (Aurora.Api.Devices.BaseMotor) with its servo, home and position, refreshed on Refresh,
// and a position box with absolute and relative move buttons for the row chosen.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Aurora;
using Aurora.Api.Devices;

namespace AuroraUIComponent.UserControls
{
    public partial class MotorStatusTableView : UserControl
    {
        private readonly DataGrid _grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true };
        private readonly TextBox _value = new TextBox { MinWidth = 60, Text = "0" };

        public MotorStatusTableView()
        {
            var moveAbs = new Button { Content = "Move Abs" };
            var moveRel = new Button { Content = "Move Rel" };
            var refresh = new Button { Content = "Refresh" };
            moveAbs.Click += (s, e) => Move(false);
            moveRel.Click += (s, e) => Move(true);
            refresh.Click += (s, e) => Refresh();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(_value);
            buttons.Children.Add(moveAbs);
            buttons.Children.Add(moveRel);
            buttons.Children.Add(refresh);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_grid);
            Content = panel;
            Loaded += (s, e) => Refresh();
        }

        private static BaseMotor[] Motors()
            => ApplicationExt.Environment?.DeviceManager.GetDevices().OfType<BaseMotor>().ToArray() ?? new BaseMotor[0];

        public void Refresh()
        {
            _grid.ItemsSource = Motors().Select(m => new
            {
                Id = m.DeviceId,
                Servo = m.IsServoOn(),
                Home = m.IsHomeCompleted(),
                Actual = m.GetCurrentPosition(),
                Target = m.GetTargetPosition(),
                Alarm = m.IsAlarm(),
            }).ToList();
        }

        private void Move(bool relative)
        {
            BaseMotor[] motors = Motors();
            int row = _grid.SelectedIndex;
            if (row < 0 || row >= motors.Length || !double.TryParse(_value.Text, out double value)) return;
            int result = relative ? motors[row].MoveRel(value) : motors[row].MoveAbs(value);
            if (result != 0) MessageBox.Show($"{motors[row].DeviceId}: move refused ({result})");
            Refresh();
        }
    }
}
