// Stand-in for the MX Component link plug-in (AuroraMXComponent): a simulated link that opens and closes; the PLC
// memory it reaches is kept by AuroraPLC.PLCBase.
namespace AuroraMXComponent
{
    public class MXComponent : AuroraPLC.IPLCNetwork
    {
        public bool IsOpen { get; private set; }
        public int Open() { IsOpen = true; return 0; }
        public int Close() { IsOpen = false; return 0; }
    }
}
