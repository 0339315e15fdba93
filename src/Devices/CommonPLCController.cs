namespace WeldingCommon.Devices
{
    using Aurora;
    using AuroraPLC;

    /// <summary>
    /// The machine's PLC device: PLCController with nothing added. The setup registers it under "PLC".
    /// </summary>
    public class CommonPLCController : PLCController
    {
        public CommonPLCController(string deviceId, ePLCNetType plcNetType, bool isSimul, PLCMMapFileType fileType, IAuroraEnvironment aurora)
            : base(deviceId, plcNetType, isSimul, fileType, aurora)
        {
        }
    }
}
