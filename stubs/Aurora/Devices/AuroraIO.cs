// Stand-in for the digital I/O board plug-in (AuroraIO): IODevice holds an IOUnit whose DI and DO bits keep what is
// written (DO by the code, DI by whoever simulates the field side through SetDiBit) and give it back by index, in
// both call forms the code uses. The points carry ids (ListDI/ListDO) as the board's config names them.
using System.Collections.Generic;
using System.Linq;
using Aurora;
using Aurora.Api;

namespace AuroraIO
{
    public class InfoIO
    {
        public enum IoType
        {
            DI,
            DO,
        }

        public string ID { get; set; }
        public string Address { get; set; }
        public string Description { get; set; }
        public IoType Type { get; set; }
    }

    public class IOConfig : IDeviceConfig
    {
        public int DICount { get; set; } = 64;
        public int DOCount { get; set; } = 64;
        /// <summary>Point ids by index; a point without one is named DI{n} / DO{n}.</summary>
        public List<string> DIIds { get; set; } = new List<string>();
        public List<string> DOIds { get; set; } = new List<string>();
    }

    public class IOUnit
    {
        private readonly bool[] _di;
        private readonly bool[] _do;

        public List<InfoIO> ListDI { get; } = new List<InfoIO>();
        public List<InfoIO> ListDO { get; } = new List<InfoIO>();

        public IOUnit(IOConfig config)
        {
            _di = new bool[config.DICount];
            _do = new bool[config.DOCount];
            for (int i = 0; i < _di.Length; i++)
                ListDI.Add(new InfoIO { ID = i < config.DIIds.Count ? config.DIIds[i] : $"DI{i}", Address = i.ToString(), Description = "", Type = InfoIO.IoType.DI });
            for (int i = 0; i < _do.Length; i++)
                ListDO.Add(new InfoIO { ID = i < config.DOIds.Count ? config.DOIds[i] : $"DO{i}", Address = i.ToString(), Description = "", Type = InfoIO.IoType.DO });
        }

        private static bool InRange(bool[] bits, int index) => index >= 0 && index < bits.Length;

        public int GetDICount() => _di.Length;
        public int GetDOCount() => _do.Length;

        public bool ReadDiBit(int index) { lock (_di) return InRange(_di, index) && _di[index]; }
        public bool ReadDoBit(int index) { lock (_do) return InRange(_do, index) && _do[index]; }

        public int ReadDiBit(int index, ref bool value)
        {
            if (!InRange(_di, index)) return -1;
            value = ReadDiBit(index);
            return 0;
        }

        public int ReadDoBit(int index, ref bool value)
        {
            if (!InRange(_do, index)) return -1;
            value = ReadDoBit(index);
            return 0;
        }

        public int WriteDoBit(int index, bool value)
        {
            if (!InRange(_do, index)) return -1;
            lock (_do) _do[index] = value;
            return 0;
        }

        /// <summary>The field side of the simulation: sets an input as the wiring would.</summary>
        public int SetDiBit(int index, bool value)
        {
            if (!InRange(_di, index)) return -1;
            lock (_di) _di[index] = value;
            return 0;
        }

        public int GetDiArray(ref bool[] values)
        {
            lock (_di) values = _di.ToArray();
            return 0;
        }

        public int GetDoArray(ref bool[] values)
        {
            lock (_do) values = _do.ToArray();
            return 0;
        }
    }

    public class IODevice : Device
    {
        protected IAuroraEnvironment _auroraEnv;
        public IOUnit _iOUnit;

        public IODevice(IAuroraEnvironment auroraEnv, string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            _auroraEnv = auroraEnv;
            _iOUnit = new IOUnit((auroraEnv?.DeviceManager?.GetDeviceConfig(deviceId) as IOConfig) ?? new IOConfig());
        }

        public bool ReadDI(int index) => _iOUnit.ReadDiBit(index);

        public int WriteDO(int index, bool value) => _iOUnit.WriteDoBit(index, value);
    }
}

namespace AuroraIO.Vendor.PAIX
{
    public class PAIXIO
    {
        public enum ePDOAddress
        {
            Operator_Console_MaintKey_Unlock = 0,
            Operator_Console_Door_Open = 1,
            GasPin35 = 35,
            GasPin36 = 36,
        }

        public enum ePDIAddress
        {
            Vac_Exhaust_Emergency = 0,
            Vac_Gap_1_Emergency = 1,
            Vac_Gap_2_Emergency = 2,
            Operator_Console_Emergency = 3,
            Operator_Console_Key_Open = 4,
            Operator_Console_Key_Release = 5,
        }
    }
}

namespace AuroraIO.AJINEXTEK
{
    public class AjinIO
    {
        public class IOModuleInfo
        {
            public enum eADIAddress
            {
                ADI0, ADI1, ADI2, ADI3, ADI4, ADI5, ADI6, ADI7, ADI8, ADI9, ADI10, ADI11, ADI12, ADI13, ADI14, ADI15,
                ADI16, ADI17, ADI18, ADI19, ADI20, ADI21, ADI22, ADI23, ADI24, ADI25, ADI26, ADI27, ADI28, ADI29, ADI30, ADI31,
            }
        }
    }
}
