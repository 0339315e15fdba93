// Stand-in for the lighting controller plug-in (AuroraLight): a simulated controller that keeps the value set on each
// channel and gives it back; its device view is a plain control bound to a view model that sets the start value.
using System.Windows.Controls;
using Aurora;
using Aurora.Api;

namespace AuroraLight
{
    public enum eLight
    {
        UDP_CH10_4IN1,
    }

    public class LightConfig : IDeviceConfig
    {
        public string IPAddress { get; set; } = "127.0.0.1";
        public int ChannelCount { get; set; } = 4;
    }

    public class LightDevice : Device
    {
        private readonly int[] _values = new int[16];

        public LightDevice(string deviceId, eLight type, bool isSimul) : base(deviceId, isSimul) { Type = type; }

        public eLight Type { get; }

        public int SetValue(int channel, int value)
        {
            if (channel < 0 || channel >= _values.Length) return -1;
            _values[channel] = value;
            return 0;
        }

        public int GetValue(int channel) => channel < 0 || channel >= _values.Length ? -1 : _values[channel];
    }
}

namespace AuroraLight.View
{
    public class UCLight : UserControl
    {
    }

    public class UCLightViewModel
    {
        public UCLightViewModel(IAuroraEnvironment aurora, string deviceId, int value)
        {
            Light = aurora?.DeviceManager?[deviceId] as LightDevice;
            Value = value;
        }

        public LightDevice Light { get; }
        public int Value { get; set; }

        public void Apply(int channel) => Light?.SetValue(channel, Value);
    }
}
