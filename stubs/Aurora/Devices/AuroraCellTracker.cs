// Stand-in for the cell tracker plug-in (AuroraCellTracker): the simulated tracker's side hands over a cell and lot id
// (Feed); ReceiveData takes the last one handed over, GetCellInfoStrings gives what was received.
using Aurora.Api;

namespace AuroraCellTracker
{
    public class CellInfoStr
    {
        public string CellID { get; set; }
        public string LotID { get; set; }
    }

    public class CellTrackerConfig : IDeviceConfig
    {
        public string IPAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; }
    }

    public class CellTracker : Device
    {
        private CellInfoStr _pending;
        private CellInfoStr _received = new CellInfoStr();

        public CellTracker(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public void Feed(string cellId, string lotId) { lock (this) _pending = new CellInfoStr { CellID = cellId, LotID = lotId }; }

        public int ReceiveData()
        {
            lock (this)
            {
                if (_pending == null)
                    return -1;
                _received = _pending;
                _pending = null;
                return 0;
            }
        }

        public CellInfoStr GetCellInfoStrings() => _received;
    }
}
