// Stand-in for the laser power meter plug-in (AuroraPowerMeter): a simulated meter that gives back the power its
// simulated side last measured (Power).
using Aurora.Api;

namespace AuroraPowerMeter
{
    public class PowerMeter : Device
    {
        public PowerMeter(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public double Power { get; set; }

        public double GetPower() => IsActivated ? Power : 0;
    }
}
