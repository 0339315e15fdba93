// Stand-in for the SMC chiller plug-in (AuroraChiller): a simulated chiller that connects on activation and keeps the
// run state it is set to; its device view is a plain control bound to a view model that reads the chiller's state.
using System.Windows.Controls;
using Aurora;
using Aurora.Api;

namespace AuroraChiller
{
    public class SmcChiller : Device
    {
        public class Config : IDeviceConfig
        {
            public string PortName { get; set; } = "COM1";
            public double TargetTemperature { get; set; } = 20;
        }

        private bool _open;

        public SmcChiller(string deviceId, int channel, bool isSimul) : base(deviceId, isSimul) { Channel = channel; }

        public int Channel { get; }
        public bool Running { get; private set; }

        protected override int DoActivate(IDeviceConfig config) { _open = true; return 0; }
        protected override int DoDeactivate() { _open = false; Running = false; return 0; }

        public bool GetConnected() => _open;
        public int SetRun(bool run) { Running = run && _open; return _open ? 0 : -1; }
        public bool GetChillerRunningFlag() => Running;
    }

    public class UCSMCChillerDevice : UserControl
    {
    }

    public class UCSMCChillerDeviceViewModel
    {
        public UCSMCChillerDeviceViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            Chiller = aurora?.DeviceManager?[deviceId] as SmcChiller;
        }

        public SmcChiller Chiller { get; }
        public bool Connected => Chiller?.GetConnected() == true;
        public bool Running => Chiller?.GetChillerRunningFlag() == true;
    }
}
