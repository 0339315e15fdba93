// Stand-in for the SMC chiller plug-in (AuroraChiller): a simulated chiller that connects on activation and reports
// its run state; its device view is a plain control with a view model.
using System.Windows.Controls;
using Aurora;
using Aurora.Api;

namespace AuroraChiller
{
    public class SmcChiller : Device
    {
        public class Config : IDeviceConfig
        {
        }

        private bool _open;

        public SmcChiller(string deviceId, int channel, bool isSimul) : base(deviceId, isSimul) { Channel = channel; }

        public int Channel { get; }
        public bool Running { get; private set; }

        protected override int DoActivate(IDeviceConfig config) { _open = true; return 0; }
        protected override int DoDeactivate() { _open = false; Running = false; return 0; }

        public bool GetConnected() => _open;
        public bool GetChillerRunningFlag() => Running;
    }

    public class UCSMCChillerDevice : UserControl
    {
    }

    public class UCSMCChillerDeviceViewModel
    {
        public UCSMCChillerDeviceViewModel(IAuroraEnvironment aurora, string deviceId)
        {
        }
    }
}
