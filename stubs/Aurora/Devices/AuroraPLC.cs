// Stand-in for the PLC device plug-in (AuroraPLC): PLCBase loads the bit and word memory maps (CSV files: Name,
// Offset, Address[, Description]) into BitInputs/BitOutputs/WordInputs/WordOutputs and reads and writes bits, words
// and double words of a simulated PLC memory, each signal found by its map offset and kept under its PLC address
// and device type. Without simulation it needs its link (MelsecNet or MXComponent stand-in) opened by Activate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Aurora.Api;
using AuroraDeviceCommon;
using AuroraPLC.Utils;

namespace AuroraPLC
{
    public enum ePLCNetType
    {
        PLC_MELSEC_NET,
        PLC_MXCOMPONENT,
    }

    public enum PLCMMapFileType
    {
        MMAP_FILE_TYPE_CSV,
        MMAP_FILE_TYPE_EXCEL,
    }

    public enum ePLCDevice
    {
        PLC_DEVICE_TYPE_MX_M,
        PLC_DEVICE_TYPE_MX_D,
    }

    public enum ePLCErrCode
    {
        PLC_ERR_NONE = 0,
        PLC_ERR_MMAP_FILE_NOT_FOUND = -1,
        PLC_ERR_MMAP_FILE_INVALID_FORMAT = -2,
        PLC_ERR_MMAP_ADDRESS_INVALID = -3,
        PLC_ERR_MMAP_ADDRESS_LIST_EMPTY = -4,
        PLC_ERR_NOT_CONNECTED = -5,
        PLC_WORD_READ_REQUEST_FAIL = -10,
        PLC_WORD_WRITE_REQUEST_FAIL = -11,
    }

    /// <summary>The link a PLCBase talks through (MelsecNet, MXComponent).</summary>
    public interface IPLCNetwork
    {
        bool IsOpen { get; }
        int Open();
        int Close();
    }

    public class PLCConfig : IDeviceConfig
    {
        public string BitInputPath { get; set; }
        public string BitOutputPath { get; set; }
        public string WordInputPath { get; set; }
        public string WordOutputPath { get; set; }
    }

    public class PLCBase : Device
    {
        private readonly Dictionary<(ePLCDevice, int), bool> _bits = new Dictionary<(ePLCDevice, int), bool>();
        private readonly Dictionary<(ePLCDevice, int), short> _words = new Dictionary<(ePLCDevice, int), short>();

        public ePLCNetType NetworkType { get; set; }
        public IPLCNetwork PLCNet { get; set; }
        public PLCMMapFileType mmapFileType { get; set; }

        public string BitInputPath { get; set; }
        public string BitOutputPath { get; set; }
        public string WordInputPath { get; set; }
        public string WordOutputPath { get; set; }

        public List<PLCMMapItem> BitInputs { get; } = new List<PLCMMapItem>();
        public List<PLCMMapItem> BitOutputs { get; } = new List<PLCMMapItem>();
        public List<PLCMMapItem> WordInputs { get; } = new List<PLCMMapItem>();
        public List<PLCMMapItem> WordOutputs { get; } = new List<PLCMMapItem>();

        public bool IsLogModePLCDetail { get; set; }

        public bool IsConnected => IsActivated && (IsSimul || PLCNet?.IsOpen == true);

        public MicroTimer _dataUpdateTimer = new MicroTimer();
        public List<object> _plcMotorList = new List<object>();
        public bool IsPLCMotionThreadRunning { get; private set; }

        public PLCBase(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            _dataUpdateTimer.UpdateRateUS = 50000;
        }

        #region Memory maps
        public void ParsePLCBitWordAddressFromCSV(string bitInputPath, string bitOutputPath, string wordInputPath, string wordOutputPath, ref ePLCErrCode errCode)
        {
            errCode = ePLCErrCode.PLC_ERR_NONE;
            var files = new[] { (bitInputPath, BitInputs), (bitOutputPath, BitOutputs), (wordInputPath, WordInputs), (wordOutputPath, WordOutputs) };
            foreach (var (path, list) in files)
            {
                list.Clear();
                ePLCErrCode result = PLCMMapItem.ReadCsv(path, list);
                if (errCode == ePLCErrCode.PLC_ERR_NONE)
                    errCode = result;
            }
        }

        /// <summary>
        /// Excel maps are read through the module's own ExcelManagementUnit.ImportFromExcel (first sheet, no header
        /// row taken), found at run time since the module's assembly builds on this one; the rows are the CSV's.
        /// </summary>
        public void ParsePLCBitWordAddressFromExcel(string bitInputPath, string bitOutputPath, string wordInputPath, string wordOutputPath, ref ePLCErrCode errCode)
        {
            var import = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("WeldingCommon.Utils.ExcelManagementUnit", false)).FirstOrDefault(t => t != null)
                ?.GetMethod("ImportFromExcel", new[] { typeof(string), typeof(bool) });
            errCode = ePLCErrCode.PLC_ERR_NONE;
            var files = new[] { (bitInputPath, BitInputs), (bitOutputPath, BitOutputs), (wordInputPath, WordInputs), (wordOutputPath, WordOutputs) };
            foreach (var (path, list) in files)
            {
                list.Clear();
                ePLCErrCode result;
                if (string.IsNullOrEmpty(path) || !File.Exists(path) || import == null)
                    result = ePLCErrCode.PLC_ERR_MMAP_FILE_NOT_FOUND;
                else
                {
                    try
                    {
                        var table = (System.Data.DataTable)import.Invoke(null, new object[] { path, false });
                        result = PLCMMapItem.ReadRows(table.Rows.Cast<System.Data.DataRow>().Select(r => r.ItemArray.Select(c => Convert.ToString(c, CultureInfo.InvariantCulture)).ToArray()), list);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"PLC {DeviceId}: {path}: {(e.InnerException ?? e).Message}");
                        result = ePLCErrCode.PLC_ERR_MMAP_FILE_INVALID_FORMAT;
                    }
                }
                if (errCode == ePLCErrCode.PLC_ERR_NONE)
                    errCode = result;
            }
        }

        private int Resolve(List<PLCMMapItem> map, int offset, out int address)
        {
            address = 0;
            if (!IsSimul && PLCNet?.IsOpen != true)
                return (int)ePLCErrCode.PLC_ERR_NOT_CONNECTED;
            PLCMMapItem item = map.FirstOrDefault(i => i.Offset == offset);
            if (item == null)
                return (int)ePLCErrCode.PLC_ERR_MMAP_ADDRESS_INVALID;
            address = item.Address;
            return 0;
        }

        private void Trace(string what, ePLCDevice device, int offset, object value)
        {
            if (IsLogModePLCDetail)
                Console.WriteLine($"PLC {DeviceId}: {what} {device} offset {offset} = {value}");
        }
        #endregion

        #region Read and write
        public (int, bool) ReadBit(int address, ePLCDevice device, bool isInput)
        {
            int err = Resolve(isInput ? BitInputs : BitOutputs, address, out int at);
            if (err != 0)
                return (err, false);
            lock (_bits)
            {
                _bits.TryGetValue((device, at), out bool value);
                Trace("ReadBit", device, address, value);
                return (0, value);
            }
        }

        public int WriteBit(int address, bool value, ePLCDevice device, bool isOutput)
        {
            int err = Resolve(isOutput ? BitOutputs : BitInputs, address, out int at);
            if (err != 0)
                return err;
            lock (_bits)
                _bits[(device, at)] = value;
            Trace("WriteBit", device, address, value);
            return 0;
        }

        public (int, short) ReadWord(int address, ePLCDevice device, bool isInput)
        {
            int err = Resolve(isInput ? WordInputs : WordOutputs, address, out int at);
            if (err != 0)
                return ((int)ePLCErrCode.PLC_WORD_READ_REQUEST_FAIL, 0);
            lock (_words)
            {
                _words.TryGetValue((device, at), out short value);
                Trace("ReadWord", device, address, value);
                return (0, value);
            }
        }

        public int WriteWord(int address, short value, ePLCDevice device, bool isOutput)
        {
            int err = Resolve(isOutput ? WordOutputs : WordInputs, address, out int at);
            if (err != 0)
                return (int)ePLCErrCode.PLC_WORD_WRITE_REQUEST_FAIL;
            lock (_words)
                _words[(device, at)] = value;
            Trace("WriteWord", device, address, value);
            return 0;
        }

        /// <summary>A double word spans the word at the signal's address (low half) and the next one (high half).</summary>
        public (int, int) ReadDWord(int address, ePLCDevice device, bool isInput)
        {
            int err = Resolve(isInput ? WordInputs : WordOutputs, address, out int at);
            if (err != 0)
                return ((int)ePLCErrCode.PLC_WORD_READ_REQUEST_FAIL, 0);
            lock (_words)
            {
                _words.TryGetValue((device, at), out short low);
                _words.TryGetValue((device, at + 1), out short high);
                int value = (ushort)low | (high << 16);
                Trace("ReadDWord", device, address, value);
                return (0, value);
            }
        }

        public int WriteDWord(int address, int value, ePLCDevice device, bool isOutput)
        {
            int err = Resolve(isOutput ? WordOutputs : WordInputs, address, out int at);
            if (err != 0)
                return (int)ePLCErrCode.PLC_WORD_WRITE_REQUEST_FAIL;
            lock (_words)
            {
                _words[(device, at)] = unchecked((short)(value & 0xFFFF));
                _words[(device, at + 1)] = unchecked((short)(value >> 16));
            }
            Trace("WriteDWord", device, address, value);
            return 0;
        }
        #endregion

        #region Activation
        protected override int DoActivate(IDeviceConfig config)
        {
            if (config is PLCConfig c)
            {
                BitInputPath = c.BitInputPath ?? BitInputPath;
                BitOutputPath = c.BitOutputPath ?? BitOutputPath;
                WordInputPath = c.WordInputPath ?? WordInputPath;
                WordOutputPath = c.WordOutputPath ?? WordOutputPath;
            }
            if (!IsSimul)
            {
                if (PLCNet == null)
                    return (int)ePLCErrCode.PLC_ERR_NOT_CONNECTED;
                int err = PLCNet.Open();
                if (err != 0)
                    return err;
            }
            _dataUpdateTimer.Start();
            return 0;
        }

        protected override int DoDeactivate()
        {
            _dataUpdateTimer.Stop();
            PLCNet?.Close();
            return 0;
        }

        public virtual int ReconnectNetwork()
        {
            if (IsSimul)
                return 0;
            if (PLCNet == null)
                return (int)ePLCErrCode.PLC_ERR_NOT_CONNECTED;
            PLCNet.Close();
            return PLCNet.Open();
        }

        public bool WaitUntilDeactivated(int timeOutMS, out int elapsedMS)
        {
            for (elapsedMS = 0; elapsedMS < timeOutMS; elapsedMS += 10)
            {
                if (!IsActivated && !_dataUpdateTimer.IsRunning)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public void StartPLCMotionThread() => IsPLCMotionThreadRunning = true;

        public void StopPLCMotionThread() => IsPLCMotionThreadRunning = false;
        #endregion
    }
}

namespace AuroraPLC.Utils
{
    /// <summary>One signal of a memory map: its name, its offset (what the code asks for) and its PLC address.</summary>
    public class PLCMMapItem
    {
        public string Name { get; set; }
        public int Offset { get; set; }
        public int Address { get; set; }
        public string Description { get; set; }

        /// <summary>Numbers are decimal or 0x-hex; a device letter before an address (M100, D200) is skipped.</summary>
        public static bool TryParseNumber(string text, out int value)
        {
            text = (text ?? "").Trim().TrimStart('M', 'D', 'm', 'd');
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Reads "Name,Offset,Address[,Description]" lines; a first line whose offset is not a number is a header.</summary>
        public static ePLCErrCode ReadCsv(string path, List<PLCMMapItem> list)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return ePLCErrCode.PLC_ERR_MMAP_FILE_NOT_FOUND;
            return ReadRows(File.ReadAllLines(path).Select(line => line.Split(',')), list);
        }

        public static ePLCErrCode ReadRows(IEnumerable<string[]> rows, List<PLCMMapItem> list)
        {
            int n = -1;
            foreach (string[] cells in rows)
            {
                n++;
                if (string.Join("", cells).Trim().Length == 0)
                    continue;
                if (cells.Length < 3)
                    return ePLCErrCode.PLC_ERR_MMAP_FILE_INVALID_FORMAT;
                if (!TryParseNumber(cells[1], out int offset))
                {
                    if (list.Count == 0 && n == 0)
                        continue;
                    return ePLCErrCode.PLC_ERR_MMAP_FILE_INVALID_FORMAT;
                }
                if (!TryParseNumber(cells[2], out int address))
                    return ePLCErrCode.PLC_ERR_MMAP_ADDRESS_INVALID;
                list.Add(new PLCMMapItem { Name = cells[0].Trim(), Offset = offset, Address = address, Description = cells.Length > 3 ? cells[3].Trim() : null });
            }
            return list.Count == 0 ? ePLCErrCode.PLC_ERR_MMAP_ADDRESS_LIST_EMPTY : ePLCErrCode.PLC_ERR_NONE;
        }
    }
}
