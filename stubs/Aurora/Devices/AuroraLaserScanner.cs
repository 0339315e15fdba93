// Stand-in for the galvo scanner plug-in (AuroraLaserScanner): every command sent between SetStartList and
// SetEndList is kept in order for that list; ExecuteList runs the kept list (moving the simulated head: jumps,
// marks, arcs, fly returns; a laser pin-out of 1 raises LaserPinOutPulse, the camera's hardware trigger) and remembers
// it as the executed list; commands sent outside a list run at once.
// GetXYPos answers the last position, GetBusyStatus/WaitForListTaskCompleted answer from the executed list, GetTime
// the executed list's motion time from its distances and speeds. SaveRecord writes the executed list to a CSV file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aurora.Api;
using AuroraDeviceCommon;

namespace AuroraLaserScanner
{
    public enum eListNo
    {
        _List1,
        _List2,
        List2,
        List3,
        POINT_LIST,
        USER_LIST_1,
        USER_LIST_2,
    }

    public enum eFunctionType
    {
        NORMAL,
        FUNCTION_WITH_LASER,
        LASER_OFF,
        List,
        eList,
        eSet,
        eStandAlone,
        UICSET,
        UICSET_OFF,
        _AO,
        Analog_Theta,
        Position,
    }

    public enum eOntheFlyCoordinate
    {
        Fixed,
        X,
        ROTATE,
    }

    public class ScannerConfig : IDeviceConfig
    {
        public double ScanXSize { get; set; } = 100;
        public double ScanYSize { get; set; } = 100;
        public double JumpSpeed { get; set; } = 1000;
        public double MarkSpeed { get; set; } = 100;
        public string CorrectionFile { get; set; }
        public string LaserCorrectionFile { get; set; }
        public double ScaleXYFactor { get; set; } = 1;
        public bool UseMarkingOnTheFly { get; set; }
        public eOntheFlyCoordinate OnTheFlyCoordinate { get; set; }
        public double MarkingOnTheFlyEncoderResolutionX { get; set; }
        public double MarkingOnTheFlyEncoderResolutionRotate { get; set; }
        public double MarkingStartEncoderPositionX { get; set; }
        public double MarkingOntheFlyOffsetX { get; set; }
        public double MarkingOntheFlyOffsetY { get; set; }
        public double MarkingOnTheFlyRotateCenterX { get; set; }
        public double MarkingOnTheFlyRotateCenterY { get; set; }
        public double MarkingRangeMinRotate { get; set; }
        public double MarkingOntheFlyParkingPositionX { get; set; }
        public double MarkingOntheFlyParkingPositionY { get; set; }
        public bool UseRecordSignal { get; set; }
        public double RecordPeriod { get; set; }
        public uint RecordSignalType1 { get; set; }
        public uint RecordSignalType2 { get; set; }
        public uint RecordSignalType3 { get; set; }
        public uint RecordSignalType4 { get; set; }
        /// <summary>Folder of the record files; empty means DATA_PATH\_device\_scanner\Record.</summary>
        public string RecordPath { get; set; }
    }

    /// <summary>One command as the scanner received it.</summary>
    public class ScannerCommand
    {
        public string Name { get; set; }
        public object[] Args { get; set; }
        public override string ToString() => Name + "(" + string.Join(", ", Args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")";
    }

    public class Scanner : Device
    {
        private readonly Dictionary<eListNo, List<ScannerCommand>> _lists = new Dictionary<eListNo, List<ScannerCommand>>();
        private eListNo? _openList;
        private double _x, _y, _time, _jumpSpeed, _markSpeed;
        private bool _stopped;

        public Scanner(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public ScannerConfig Config => this.ConfigOf<ScannerConfig>();

        /// <summary>The commands sent outside any list, in order.</summary>
        public List<ScannerCommand> Immediate { get; } = new List<ScannerCommand>();
        public eListNo? ExecutedList { get; private set; }
        public int CorrectionTable { get; private set; }
        public double EncoderX { get; set; }
        public double EncoderY { get; set; }

        /// <summary>A list's laser pin-out going to 1; on the machine that pulse is the camera's hardware trigger.</summary>
        public static event Action LaserPinOutPulse;

        public List<ScannerCommand> GetList(eListNo list) => _lists.TryGetValue(list, out var l) ? l : new List<ScannerCommand>();

        protected override int DoActivate(IDeviceConfig config)
        {
            _jumpSpeed = Config.JumpSpeed;
            _markSpeed = Config.MarkSpeed;
            return 0;
        }

        public int Open() => 0;

        private int Cmd(string name, params object[] args)
        {
            var command = new ScannerCommand { Name = name, Args = args };
            if (_openList.HasValue)
                _lists[_openList.Value].Add(command);
            else
            {
                Immediate.Add(command);
                Run(command);
            }
            return 0;
        }

        private void MoveTo(double x, double y, double speed)
        {
            double distance = Math.Sqrt((x - _x) * (x - _x) + (y - _y) * (y - _y));
            if (speed > 0)
                _time += distance / speed;
            _x = x;
            _y = y;
        }

        private static double D(object o) => Convert.ToDouble(o, CultureInfo.InvariantCulture);

        private void Run(ScannerCommand c)
        {
            object[] a = c.Args;
            switch (c.Name)
            {
                case nameof(JumpAbs): case nameof(ParaJumpAbs): case nameof(Fly_Return): MoveTo(D(a[0]), D(a[1]), _jumpSpeed); break;
                case nameof(JumpRel): case nameof(ParaJumpRel): MoveTo(_x + D(a[0]), _y + D(a[1]), _jumpSpeed); break;
                case nameof(MarkAbs): case nameof(ParaMarkAbs): MoveTo(D(a[0]), D(a[1]), _markSpeed); break;
                case nameof(ParaMarkRel): MoveTo(_x + D(a[0]), _y + D(a[1]), _markSpeed); break;
                case nameof(ArcAbs):
                    {
                        // Counter-clockwise for a positive sweep angle (degrees) around the centre.
                        double cx = D(a[0]), cy = D(a[1]), rad = D(a[2]) * Math.PI / 180;
                        double r = Math.Sqrt((_x - cx) * (_x - cx) + (_y - cy) * (_y - cy));
                        if (_markSpeed > 0) _time += Math.Abs(rad) * r / _markSpeed;
                        double dx = _x - cx, dy = _y - cy;
                        _x = cx + dx * Math.Cos(rad) - dy * Math.Sin(rad);
                        _y = cy + dx * Math.Sin(rad) + dy * Math.Cos(rad);
                        break;
                    }
                case nameof(SetJumpSpeed): case nameof(SetJumpSpeedCtrl): _jumpSpeed = D(a[0]); break;
                case nameof(SetMarkSpeed): _markSpeed = D(a[0]); break;
                case nameof(SetLaserPinOutList): if (Convert.ToInt32(a[0]) == 1) LaserPinOutPulse?.Invoke(); break;
            }
        }

        #region List control
        public int SelectCorrectionTable(int table) { CorrectionTable = table; return 0; }

        public int SetStartList(eListNo list)
        {
            _lists[list] = new List<ScannerCommand>();
            _openList = list;
            return 0;
        }

        public int SetEndList() { _openList = null; return 0; }

        public int ExecuteList(eListNo list)
        {
            if (!_lists.ContainsKey(list))
                return -1;
            ExecutedList = list;
            _stopped = false;
            _time = 0;
            foreach (ScannerCommand command in _lists[list])
            {
                if (_stopped) break;
                Run(command);
            }
            return 0;
        }

        public int StopExecution() { _stopped = true; return 0; }

        /// <summary>The simulated head runs an executed list at once, so it is never left busy.</summary>
        public bool GetBusyStatus() => false;

        public int WaitForListTaskCompleted(int timeOutMs, object param = null) => ExecutedList.HasValue ? 0 : -1;

        public uint ReadStatus() => GetBusyStatus() ? 1u : 0u;

        public uint GetMarkingInfo() => 0;

        public uint GetLastError() => 0;

        /// <summary>Motion time of the executed list in seconds (distances over the jump and mark speeds).</summary>
        public double GetTime() => _time;
        #endregion

        #region Commands
        public int SetLaserTiming(uint halfPeriod, uint pulseWidth1, uint pulseWidth2) => Cmd(nameof(SetLaserTiming), halfPeriod, pulseWidth1, pulseWidth2);
        public int SetLaesrDelay(int laserOnDelay, int laserOffDelay) => Cmd(nameof(SetLaesrDelay), laserOnDelay, laserOffDelay);
        public int SetLaserPulseCtrl(uint halfPeriod, uint pulseWidth) => Cmd(nameof(SetLaserPulseCtrl), halfPeriod, pulseWidth);
        public int SetStandby(uint halfPeriod, uint pulseWidth) => Cmd(nameof(SetStandby), halfPeriod, pulseWidth);
        public int WriteDA(uint channel, float value, eFunctionType type = eFunctionType.NORMAL) => Cmd(nameof(WriteDA), channel, value, type);
        public int SetJumpSpeed(double speed) => Cmd(nameof(SetJumpSpeed), speed);
        public int SetJumpSpeedCtrl(double speed) => Cmd(nameof(SetJumpSpeedCtrl), speed);
        public int SetMarkSpeed(double speed) => Cmd(nameof(SetMarkSpeed), speed);
        public int JumpAbs(double posX, double posY, eFunctionType type = eFunctionType.NORMAL) => Cmd(nameof(JumpAbs), posX, posY, type);
        public int JumpRel(double dx, double dy, eFunctionType type = eFunctionType.NORMAL) => Cmd(nameof(JumpRel), dx, dy, type);
        public int MarkAbs(double x, double y) => Cmd(nameof(MarkAbs), x, y);
        public int ArcAbs(double centerX, double centerY, double sweepAngle) => Cmd(nameof(ArcAbs), centerX, centerY, sweepAngle);
        public int ParaJumpAbs(double x, double y, float power) => Cmd(nameof(ParaJumpAbs), x, y, power);
        public int ParaJumpRel(double dx, double dy, float power) => Cmd(nameof(ParaJumpRel), dx, dy, power);
        public int ParaMarkAbs(double x, double y, float power) => Cmd(nameof(ParaMarkAbs), x, y, power);
        public int ParaMarkRel(double dx, double dy, float power) => Cmd(nameof(ParaMarkRel), dx, dy, power);
        public int SetScannerDelay(uint jumpDelay, uint markDelay, uint polygonDelay) => Cmd(nameof(SetScannerDelay), jumpDelay, markDelay, polygonDelay);
        public int SetVectorControl(int mode, int value) => Cmd(nameof(SetVectorControl), mode, value);
        public int SetWobbelDirection(double x, double y) => Cmd(nameof(SetWobbelDirection), x, y);
        public int SetWobbelMode(bool on, double transversal, double longitudinal, double frequency, int mode) => Cmd(nameof(SetWobbelMode), on, transversal, longitudinal, frequency, mode);
        public int SetWobbelVector(double x, double y, uint period, int mode) => Cmd(nameof(SetWobbelVector), x, y, period, mode);
        public int LaserOnList(double time) => Cmd(nameof(LaserOnList), time);
        public int LongDelay(uint time) => Cmd(nameof(LongDelay), time);
        public int SetLaserPinOutList(int pins) => Cmd(nameof(SetLaserPinOutList), pins);
        public int SetLaserPinOut(int pins) => Cmd(nameof(SetLaserPinOut), pins);
        public int LaserSignalOn() => Cmd(nameof(LaserSignalOn));
        public int LaserSignalOff() => Cmd(nameof(LaserSignalOff));
        public int SetFlyX(double resolution) => Cmd(nameof(SetFlyX), resolution);
        public int SetFlyRotate(double resolution) => Cmd(nameof(SetFlyRotate), resolution);
        public int WaitForEncoderX(double position) => Cmd(nameof(WaitForEncoderX), position);
        public int WaitForEncoderRotateX(double position) => Cmd(nameof(WaitForEncoderRotateX), position);
        public int StoreEncoder(int pos) => Cmd(nameof(StoreEncoder), pos);
        public int SaveAndRestartTimer() => Cmd(nameof(SaveAndRestartTimer));
        public int Fly_Return() => Cmd(nameof(Fly_Return), _x, _y);
        public int Fly_Return(double x, double y) => Cmd(nameof(Fly_Return), x, y);
        public int SetTrigger(uint period, uint signal1, uint signal2, uint signal3, uint signal4) => Cmd(nameof(SetTrigger), period, signal1, signal2, signal3, signal4);
        public int InitFly2D(int x, int y) => Cmd(nameof(InitFly2D), x, y);
        public int SetRotateCenter(double x, double y) => Cmd(nameof(SetRotateCenter), x, y);
        public int SimulateEncoder(int mode) => Cmd(nameof(SimulateEncoder), mode);
        #endregion

        #region Position
        public void GetXYPos(out double x, out double y) { x = _x; y = _y; }
        public double GetCommandPosX() => _x;
        public double GetCommandPosY() => _y;

        public int GetEncoder(ref double x, ref double y, bool inMM = false)
        {
            x = EncoderX;
            y = EncoderY;
            return 0;
        }
        #endregion

        #region Records
        private string RecordFolder => string.IsNullOrEmpty(Config.RecordPath) ? DeviceConfigExt.DataPath("_device", "_scanner", "Record") : Config.RecordPath;

        /// <summary>Writes the executed list's commands to RecordFolder\&lt;kind&gt; ("CoordinateFile" goes to Coordinate).</summary>
        public int SaveRecord(string kind, bool clearFiledData = false, List<int> moduleNumbers = null, int weldLine = 0)
        {
            string folder = Path.Combine(RecordFolder, kind.EndsWith("File") ? kind.Substring(0, kind.Length - 4) : kind);
            Directory.CreateDirectory(folder);
            var lines = new List<string> { $"# weldLine={weldLine};modules={string.Join(" ", moduleNumbers ?? new List<int>())}" };
            lines.AddRange(ExecutedList.HasValue ? GetList(ExecutedList.Value).Select(c => c.ToString()) : Enumerable.Empty<string>());
            File.WriteAllLines(Path.Combine(folder, $"{kind}_{DateTime.Now:yyyyMMdd_HHmmss_fff}.csv"), lines);
            return 0;
        }

        public string GetLatestFile(string folder)
        {
            if (!Directory.Exists(folder))
                return null;
            return new DirectoryInfo(folder).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).Select(f => f.FullName).FirstOrDefault();
        }

        public int SaveRecordZip(string coordinateFile, string metadataFile)
        {
            if (coordinateFile == null)
                return -1;
            string zip = Path.ChangeExtension(coordinateFile, ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                foreach (string file in new[] { coordinateFile, metadataFile }.Where(File.Exists))
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
            return 0;
        }
        #endregion
    }
}
