// Stand-in for the vision framework's camera config, the part the machine's camera reads (VisionCommon.CamConfig:
// connection, trigger, exposure, flip and timing; eBoardType): plain data the host keeps per camera device.
namespace VisionCommon
{
    public enum eBoardType { GEV, GEN_TL }

    public class CamConnConfig
    {
        public eBoardType BoardType { get; set; } = eBoardType.GEV;
        public int BoardSlotPos { get; set; }
        public int BoardPortPos { get; set; }
        /// <summary>DCF file; empty means none (a GEV camera is then found by its address).</summary>
        public string ConnFilePath { get; set; } = string.Empty;
        public string IpAddress { get; set; } = "127.0.0.1";
    }

    public class HwTrigConfig
    {
        public int ProcBufSize { get; set; } = 2;
    }

    public class TriggerModeConfig
    {
        public bool UseHwTrigger { get; set; }
        public bool IsFlying { get; set; }
    }

    public partial class ChildImageConfig
    {
        public bool Enabled { get; set; }
    }

    public partial class CamConfig
    {
        public CamConnConfig CamConnConfig { get; set; } = new CamConnConfig();
        public FlipAndRotation FlipAndRotation { get; set; } = new FlipAndRotation();
        public double ExposureTime_Ms { get; set; } = 10;
        public HwTrigConfig HwTrigConfig { get; set; } = new HwTrigConfig();
        public TriggerModeConfig TriggerMode { get; set; } = new TriggerModeConfig();
        public int GrabTimeout_Ms { get; set; } = 1000;
        public int LiveDelay_Ms { get; set; } = 30;

        /// <summary>Without a hardware trigger every grab is software-triggered.</summary>
        public bool IsAlwaysSwTrigger() => !TriggerMode.UseHwTrigger;
    }
}
