// Stand-in for the CAS scale plug-in (AuroraCAS): gives back the weight its simulated side last put on it and the
// limits of its config.
using Aurora.Api;
using AuroraDeviceCommon;

namespace AuroraCAS
{
    public class CASConfig : IDeviceConfig
    {
        public double LowLimit { get; set; }
        public double HighLimit { get; set; } = 100;
    }

    public class CAS : Device
    {
        public CAS(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public CASConfig Config => this.ConfigOf<CASConfig>();
        public double Weight { get; set; }

        public double GetCurrentWeight() => Weight;
        public double GetLowLimit() => Config.LowLimit;
        public double GetHighLimit() => Config.HighLimit;
    }
}
