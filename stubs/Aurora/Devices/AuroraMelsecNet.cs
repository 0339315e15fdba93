// Stand-in for the MELSECNET link plug-in (AuroraMelsecNet): a simulated link that opens and closes; the PLC memory
// it reaches is kept by AuroraPLC.PLCBase.
namespace AuroraMelsecNet
{
    public class MelsecNet : AuroraPLC.IPLCNetwork
    {
        public bool IsOpen { get; private set; }
        public int Open() { IsOpen = true; return 0; }
        public int Close() { IsOpen = false; return 0; }
    }
}
