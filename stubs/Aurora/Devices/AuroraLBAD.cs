// Stand-in for the LBAD weld monitor plug-in (AuroraLBAD): LBAD keeps the lot/cell/recipe/model it is sent, the
// results the simulated monitor hands back (AddResult) and its connection; StreamLBADClient keeps the handshake it
// is sent (ready, cell and lot ids, weld trigger, stop) and judges complete once a started weld has stopped.
using System.Collections.Generic;
using Aurora.Api;
using AuroraDeviceCommon;

namespace AuroraLBAD
{
    public class LBADConfig : IDeviceConfig
    {
        public string IPAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; }
    }

    public class LBAD_PILOT
    {
        public struct stReceiveData
        {
            public int nBodySize;
            public short nCmd;
            public string LotID;
            public string CellID;
            public short nRecipeID;
            public short nResultFlag;
            public double[] arrAverage;
            public double[] arrMin;
            public double[] arrMax;
            public double[] arrStdev;
            public double dRateDifference;
            public double dCenterX;
            public double dCenterY;
            public double dCircularity;
            public double dOuterDiameter;
        }
    }

    public class LBAD : Aurora.Api.Device
    {
        private readonly List<LBAD_PILOT.stReceiveData> _results = new List<LBAD_PILOT.stReceiveData>();
        private bool _open;

        public LBAD(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public LBADConfig Config => this.ConfigOf<LBADConfig>();

        public string LotID { get; private set; }
        public string CellID { get; private set; }
        public int RecipeNo { get; private set; }
        public int ModelNo { get; private set; }
        public bool ReadyByAuto { get; set; } = true;

        protected override int DoActivate(IDeviceConfig config) => Open(Config);

        protected override int DoDeactivate() { DisConnect(); return 0; }

        public int Open(LBADConfig config) { DeviceConfig = config; _open = true; return 0; }

        public void DisConnect() => _open = false;

        public bool GetConnected() => _open;

        public bool GetReadybyAuto() => ReadyByAuto;

        public int SendInfoData(string lotId, string cellId, int recipeNo, int modelNo)
        {
            LotID = lotId; CellID = cellId; RecipeNo = recipeNo; ModelNo = modelNo;
            return _open ? 0 : -1;
        }

        public int SendCellData() => SendInfoData(LotID, CellID, RecipeNo, ModelNo);

        /// <summary>The simulated monitor's side: a result it sends back.</summary>
        public void AddResult(LBAD_PILOT.stReceiveData data) { lock (_results) _results.Add(data); }

        public void ClearResultDataList() { lock (_results) _results.Clear(); }

        public int GetResultDataList(out List<LBAD_PILOT.stReceiveData> list)
        {
            lock (_results) list = new List<LBAD_PILOT.stReceiveData>(_results);
            return 0;
        }

        /// <summary>The result flag of the last result received, -1 when none.</summary>
        public int GetResult(out short result)
        {
            lock (_results) result = _results.Count == 0 ? (short)-1 : _results[_results.Count - 1].nResultFlag;
            return result < 0 ? -1 : 0;
        }
    }
}

namespace AuroraLBAD.Services
{
    public class LBADDataService
    {
        public class s_JOB_INSPECT_RESULT
        {
            public string LotID { get; set; }
            public string CellID { get; set; }
            public int Result { get; set; }
        }
    }

    public class StreamLBADClient
    {
        public enum eJudgeFlag
        {
            NONE,
            OK,
            NG,
            FATAL,
        }

        public bool Connected { get; set; } = true;
        public int CellID { get; private set; }
        public int LotID { get; private set; }
        public bool WeldTrigger { get; private set; }
        public bool WeldStopped { get; private set; }

        public bool CheckReadyStatus() => Connected;
        public bool SendCellID(int id) { CellID = id; return Connected; }
        public bool SendLotID(int id) { LotID = id; return Connected; }
        public bool SetWeldTriggerOn() { WeldTrigger = Connected; WeldStopped = false; return Connected; }
        public bool SendWeldingStop() { WeldStopped = WeldTrigger; WeldTrigger = false; return Connected; }

        public eJudgeFlag CheckJudgeComplete() => !Connected ? eJudgeFlag.FATAL : WeldStopped ? eJudgeFlag.OK : eJudgeFlag.NONE;
    }
}
