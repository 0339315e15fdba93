// Stand-in for the host control library's motor table (AuroraUIComponent.UserControls.MotorStatusTableView): one row
// per motor axis of the host (Aurora.Api.Devices.BaseMotor) with its servo, home and position, refreshed on Refresh.
using System.Linq;
using System.Windows.Controls;
using Aurora;
using Aurora.Api.Devices;

namespace AuroraUIComponent.UserControls
{
    public partial class MotorStatusTableView : UserControl
    {
        private readonly DataGrid _grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true };

        public MotorStatusTableView()
        {
            Content = _grid;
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
    }
}
