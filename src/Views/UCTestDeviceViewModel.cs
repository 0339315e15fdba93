/*
 * Gives a WPF test panel one command per welding-line device; each command takes the name of a
 * device call and runs that call once with fixed arguments. The constructor looks up each device
 * in the Aurora environment's device manager by key, sets the matching Enabled flag when the
 * lookup succeeds, creates the commands and fills the per-device lists of call names. A command's
 * parameter is expected to be one of the names in that device's list. Each handler switches on
 * that string, so list entries and case labels must match exactly, and the handler then calls
 * straight into the device field resolved at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Windows.Input;
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraCAS;
using AuroraCellTracker;
using AuroraIO;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraLBAD;
using AuroraMotionBoard.Ajin;
using AuroraOCT;
using WeldingCommon.Utils;

namespace WeldingCommon.Views
{
    /// <summary>
    /// Device fields are resolved once in the constructor and are readonly, so a device registered
    /// after construction is not picked up until a new view model is built.
    /// </summary>
    public class UCTestDeviceViewModel : NotifyPropertyChangedBase
    {
        // Service
        private readonly Logger Log = new Logger(nameof(UCTestDeviceViewModel));

        // IAuroraEnvironment
        private readonly IAuroraEnvironment _AuroraEnv = null;

        // CAS
        private readonly CAS _CAS = null;

        // CellTracker
        private readonly CellTracker _CellTracker = null;

        // IODevice
        private readonly IODevice _IODevice = null;

        // Laser
        private readonly Laser _Laser = null;

        // Scanner
        private readonly Scanner _Scanner = null;

        // LBAD
        private readonly LBAD _LBAD = null;

        // AJINDevice
        private readonly AJINDevice _AJINDevice = null;
        /// <summary>
        /// The AJIN test needs this motor entry as well as the board, because MoveABS takes its
        /// speed, acceleration and deceleration from the motor's configuration.
        /// </summary>
        private readonly AJINMotor _AJINMotor = null;

        // OCTDevice
        private readonly OCT _OCT = null;

        // Variables
        private string _Selected_CASMethod = null;
        /// <summary>
        /// Each Selected_ field holds the call name picked for one device; the handlers read the
        /// name from the command parameter, not from these fields.
        /// </summary>
        private string _Selected_CellTrackerMethod = null;
        private string _Selected_IODeviceMethod = null;
        private string _Selected_LaserMethod = null;
        private string _Selected_ScannerMethod = null;
        private string _Selected_LBADMethod = null;
        private string _Selected_AJINDeviceMethod = null;
        private string _Selected_OCTMethod = null;

        // Command
        public ICommand CMD_VisibleChanged { get; }
        /// <summary>
        /// Each command is created once in the constructor and wraps the handler of the same
        /// device; no can-execute check is supplied.
        /// </summary>
        public ICommand CMD_TestDevice_CAS { get; }
        public ICommand CMD_TestDevice_CellTracker { get; }
        public ICommand CMD_TestDevice_IODevice { get; }
        public ICommand CMD_TestDevice_Laser { get; }
        public ICommand CMD_TestDevice_Scanner { get; }
        public ICommand CMD_TestDevice_LBAD { get; }
        public ICommand CMD_TestDevice_AJINDevice { get; }
        public ICommand CMD_TestDevice_OCT { get; }


        // IsEnabled
        private bool _CASEnabled = false;
        /// <summary>
        /// Each Enabled flag starts false and is set true only in the constructor, once its device
        /// has been resolved; no shown code sets it back to false.
        /// </summary>
        public bool CASEnabled
        {
            set { SetProperty(ref _CASEnabled, value); }
            get { return _CASEnabled; }
        }

        private bool _CellTrackerEnabled = false;
        public bool CellTrackerEnabled
        {
            set { SetProperty(ref _CellTrackerEnabled, value); }
            get { return _CellTrackerEnabled; }
        }

        private bool _IODeviceEnabled = false;
        public bool IODeviceEnabled
        {
            set { SetProperty(ref _IODeviceEnabled, value); }
            get { return _IODeviceEnabled; }
        }

        private bool _LaserEnabled = false;
        public bool LaserEnabled
        {
            set { SetProperty(ref _LaserEnabled, value); }
            get { return _LaserEnabled; }
        }

        private bool _ScannerEnabled = false;
        public bool ScannerEnabled
        {
            set { SetProperty(ref _ScannerEnabled, value); }
            get { return _ScannerEnabled; }
        }

        private bool _LBADEnabled = false;
        public bool LBADEnabled
        {
            set { SetProperty(ref _LBADEnabled, value); }
            get { return _LBADEnabled; }
        }

        private bool _AJINDeviceEnabled = false;
        public bool AJINDeviceEnabled
        {
            set { SetProperty(ref _AJINDeviceEnabled, value); }
            get { return _AJINDeviceEnabled; }
        }

        private bool _OCTEnabled = false;
        public bool OCTEnabled
        {
            set { SetProperty(ref _OCTEnabled, value); }
            get { return _OCTEnabled; }
        }


        // Variable
        public string Selected_CASMethod
        {
            set { SetProperty(ref _Selected_CASMethod, value); }
            get { return _Selected_CASMethod; }
        }

        public string Selected_CellTrackerMethod
        {
            set { SetProperty(ref _Selected_CellTrackerMethod, value); }
            get { return _Selected_CellTrackerMethod; }
        }

        public string Selected_IODeviceMethod
        {
            set { SetProperty(ref _Selected_IODeviceMethod, value); }
            get { return _Selected_IODeviceMethod; }
        }

        public string Selected_LaserMethod
        {
            set { SetProperty(ref _Selected_LaserMethod, value); }
            get { return _Selected_LaserMethod; }
        }

        public string Selected_ScannerMethod
        {
            set { SetProperty(ref _Selected_ScannerMethod, value); }
            get { return _Selected_ScannerMethod; }
        }

        public string Selected_LBADMethod
        {
            set { SetProperty(ref _Selected_LBADMethod, value); }
            get { return _Selected_LBADMethod; }
        }

        public string Selected_AJINDeviceMethod
        {
            set { SetProperty(ref _Selected_AJINDeviceMethod, value); }
            get { return _Selected_AJINDeviceMethod; }
        }

        public string Selected_OCTMethod
        {
            set { SetProperty(ref _Selected_OCTMethod, value); }
            get { return _Selected_OCTMethod; }
        }


        // UI List
        public ObservableCollection<string> CASMethodList { set; get; } = new ObservableCollection<string>();
        /// <summary>
        /// Every list is filled once in the constructor, and each entry must equal a case label in
        /// the matching handler.
        /// </summary>
        public ObservableCollection<string> CellTrackerMethodList { set; get; } = new ObservableCollection<string>();
        public ObservableCollection<string> IODeviceMethodList { set; get; } = new ObservableCollection<string>();
        public ObservableCollection<string> LaserMethodList { set; get; } = new ObservableCollection<string>();
        public ObservableCollection<string> ScannerMethodList { set; get; } = new ObservableCollection<string>();
        public ObservableCollection<string> LBADMethodList { set; get; } = new ObservableCollection<string>();
        public ObservableCollection<string> AJINDeviceMethodList { set; get; } = new ObservableCollection<string>();
        public ObservableCollection<string> OCTMethodList { set; get; } = new ObservableCollection<string>();


        /// <summary>
        /// Resolves each device by its manager key and enables that device's controls only when the
        /// lookup yields an object of the expected type, then wires the commands and call-name
        /// lists.
        /// </summary>
        public UCTestDeviceViewModel(IAuroraEnvironment aurora)
        {
            _AuroraEnv = aurora;
            // The as cast yields null when the entry under the key is of another type, so that
            // device stays disabled instead of the constructor throwing.
            _CAS = _AuroraEnv.DeviceManager["CAS"] as CAS;
            if (_CAS != null)
            {
                CASEnabled = true;
            }
            _CellTracker = _AuroraEnv.DeviceManager["CellTracker"] as CellTracker;
            if (_CellTracker != null)
            {
                CellTrackerEnabled = true;
            }
            _IODevice = _AuroraEnv.DeviceManager["IO_Board"] as IODevice;
            if (_IODevice != null)
            {
                IODeviceEnabled = true;
            }
            _Laser = _AuroraEnv.DeviceManager["Laser"] as Laser;
            if (_Laser != null)
            {
                LaserEnabled = true;
            }
            _Scanner = _AuroraEnv.DeviceManager["Scanner"] as Scanner;
            if (_Scanner != null)
            {
                ScannerEnabled = true;
            }
            _LBAD = _AuroraEnv.DeviceManager["LBAD"] as LBAD;
            if (_LBAD != null)
            {
                LBADEnabled = true;
            }
            _AJINDevice = _AuroraEnv.DeviceManager["AJIN"] as AJINDevice;
            // The Z stage motor is looked up under its own key, separate from the AJIN board.
            _AJINMotor = _AuroraEnv.DeviceManager["AJINStageMotorZ"] as AJINMotor;
            // Both the board and the motor must resolve; with only one of them the AJIN controls
            // stay disabled.
            if (_AJINDevice != null && _AJINMotor != null)
            {
                AJINDeviceEnabled = true;
            }
            _OCT = _AuroraEnv.DeviceManager["OCT"] as OCT;
            if (_OCT != null)
            {
                OCTEnabled = true;
            }

            // Command
            CMD_TestDevice_CAS = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_CAS));
            // The commands are created after the device lookups, and the handlers dereference the
            // device fields without a null check, so they rely on being invoked only when the
            // matching Enabled flag is true.
            CMD_TestDevice_CellTracker = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_CellTracker));
            CMD_TestDevice_IODevice = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_IODevice));
            CMD_TestDevice_Laser = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_Laser));
            CMD_TestDevice_Scanner = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_Scanner));
            CMD_TestDevice_LBAD = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_LBAD));
            CMD_TestDevice_AJINDevice = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_AJINDevice));
            CMD_TestDevice_OCT = new DelegateCommand(new Action<Object>(PerformCmdTestDevice_OCT));

            // Method lists
            CASMethodList.Add("GetCurrentWeight");
            // A name added here without a matching case in the handler makes the command do
            // nothing, since no switch has a default branch.
            CASMethodList.Add("GetLowLimit");
            CASMethodList.Add("GetHighLimit");

            CellTrackerMethodList.Add("ReceiveData");
            CellTrackerMethodList.Add("GetCellInfoStrings");
            CellTrackerMethodList.Add("SaveSendingData");

            IODeviceMethodList.Add("WriteDoBit");
            IODeviceMethodList.Add("ReadDiBit");
            IODeviceMethodList.Add("ReadDoBit");

            LaserMethodList.Add("GetConnected");
            LaserMethodList.Add("Open");
            LaserMethodList.Add("PilotLaserOff");
            LaserMethodList.Add("LaserOff");
            LaserMethodList.Add("GetLaserReady");
            LaserMethodList.Add("GetPilotLaserStatus");
            LaserMethodList.Add("GetPilotLaserSetBitStatus");

            ScannerMethodList.Add("StopExecution");
            ScannerMethodList.Add("WriteDA");
            ScannerMethodList.Add("SelectCorrectionTable");
            ScannerMethodList.Add("Open");
            ScannerMethodList.Add("GetTime");
            ScannerMethodList.Add("GetBusyStatus");
            ScannerMethodList.Add("GetXYPos");
            ScannerMethodList.Add("GetLatestFile");

            LBADMethodList.Add("SendCellData");
            LBADMethodList.Add("GetResult");
            LBADMethodList.Add("GetLaserPower");
            LBADMethodList.Add("GetConnected");
            LBADMethodList.Add("DisConnect");
            LBADMethodList.Add("Open");

            AJINDeviceMethodList.Add("MoveABS");
            AJINDeviceMethodList.Add("GetCurrentPosition");
            AJINDeviceMethodList.Add("CheckInside");
            AJINDeviceMethodList.Add("ReadInMotion");

            OCTMethodList.Add("AddWorkPieceID");
            OCTMethodList.Add("SetProgram");
            OCTMethodList.Add("GetRemoteControl");
            OCTMethodList.Add("SetRemoteControl");
            OCTMethodList.Add("EnterRemoteMode");
            OCTMethodList.Add("SaveMetaData");
        }


        /// <summary>
        /// Runs one CAS call chosen by name; the returned value is not used.
        /// </summary>
        private void PerformCmdTestDevice_CAS(object commandParameter)
        {
            // A parameter that is not a string throws InvalidCastException here; a null string
            // matches no case, so no call is made.
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "GetCurrentWeight":
                    _CAS.GetCurrentWeight();
                    break;
                case "GetLowLimit":
                    _CAS.GetLowLimit();
                    break;
                case "GetHighLimit":
                    _CAS.GetHighLimit();
                    break;
            }
        }

        private void PerformCmdTestDevice_CellTracker(object commandParameter)
        {
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "ReceiveData":
                    _CellTracker.ReceiveData();
                    break;
                case "GetCellInfoStrings":
                    _CellTracker.GetCellInfoStrings();
                    break;
                case "SaveSendingData":
                    {
                        string cellBarcode = "";
                        string val_CellBarcode = "";
                        string logDir = "";
                        // This case writes through the shared CSV helper rather than through the
                        // CellTracker device.
                        ExcelManagementUnit.AppendStringInCSV(logDir, cellBarcode, val_CellBarcode, true);
                    }
                    break;
            }
        }

        private void PerformCmdTestDevice_IODevice(object commandParameter)
        {
            // Bit index 1 is used for every IO call; data is the value written by WriteDoBit,
            // while both reads overwrite it through ref.
            int index = 1;
            bool data = true;
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "WriteDoBit":
                    // The bit calls go through the device's inner IO unit, not through IODevice
                    // itself.
                    _IODevice._iOUnit.WriteDoBit(index, data);
                    break;
                case "ReadDiBit":
                    _IODevice._iOUnit.ReadDiBit(index, ref data);
                    break;
                case "ReadDoBit":
                    _IODevice._iOUnit.ReadDoBit(index, ref data);
                    break;
            }
        }

        private void PerformCmdTestDevice_Laser(object commandParameter)
        {
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "GetConnected":
                    _Laser.GetConnected();
                    break;
                case "Open":
                    // Reopens the laser with the configuration object it already holds.
                    _Laser.Open(_Laser.Config);
                    break;
                case "PilotLaserOff":
                    _Laser.PilotLaserOff();
                    break;
                case "LaserOff":
                    _Laser.LaserOff();
                    break;
                case "GetLaserReady":
                    _Laser.GetLaserReady();
                    break;
                case "GetPilotLaserStatus":
                    _Laser.GetPilotLaserStatus();
                    break;
                case "GetPilotLaserSetBitStatus":
                    _Laser.GetPilotLaserSetBitStatus();
                    break;
            }
        }

        private void PerformCmdTestDevice_Scanner(object commandParameter)
        {
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "StopExecution":
                    _Scanner.StopExecution();
                    break;
                case "WriteDA":
                    // Fixed test arguments are passed together with the Position function type.
                    _Scanner.WriteDA(1, 0, eFunctionType.Position);
                    break;
                case "SelectCorrectionTable":
                    _Scanner.SelectCorrectionTable(1);
                    break;
                case "Open":
                    _Scanner.Open();
                    break;
                case "GetTime":
                    _Scanner.GetTime();
                    break;
                case "GetBusyStatus":
                    _Scanner.GetBusyStatus();
                    break;
                case "GetXYPos":
                    {
                        double x, y;
                        // The position read into x and y stays local to this case.
                        _Scanner.GetXYPos(out x, out y);
                    }
                    break;
                case "GetLatestFile":
                    {
                        // With DATA_PATH set to C:\Data the key becomes
                        // C:\Data\_device\_scanner\Record\Metadata; if the setting is absent, Get
                        // returns null and Path.Combine throws ArgumentNullException.
                        string dataPath = ConfigurationManager.AppSettings.Get("DATA_PATH");
                        string searchPath = Path.Combine(dataPath, "_device", "_scanner", "Record");
                        // The Metadata part is appended as a plain string rather than through
                        // Path.Combine.
                        string searchKey = searchPath + @"\Metadata";
                        _Scanner.GetLatestFile(searchKey);
                    }
                    break;
            }
        }

        private void PerformCmdTestDevice_LBAD(object commandParameter)
        {
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "SendCellData":
                    _LBAD.SendCellData();
                    break;
                case "GetResult":
                    // A local declared in a case section is scoped to the whole switch block, so
                    // this name cannot be reused in another case.
                    short lbadResultVal;
                    _LBAD.GetResult(out lbadResultVal);
                    break;
                case "GetLaserPower":
                    break;
                case "GetConnected":
                    _LBAD.GetConnected();
                    break;
                case "DisConnect":
                    _LBAD.DisConnect();
                    break;
                case "Open":
                    // Like the laser test, reopens the LBAD with its own stored configuration.
                    _LBAD.Open(_LBAD.Config);
                    break;
            }
        }

        private void PerformCmdTestDevice_AJINDevice(object commandParameter)
        {
            // Every AJIN call uses axis 0, and the target position is 0.
            int axisNo = 0;
            double subTeachPos = 0;
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "MoveABS":
                    // Moves axis 0 to absolute position 0 using the speed, acceleration and
                    // deceleration held in the Z motor's configuration.
                    _AJINDevice.MoveABS(axisNo, subTeachPos, _AJINMotor._Config.Speed, _AJINMotor._Config.Acceleration, _AJINMotor._Config.Deceleration);
                    break;
                case "GetCurrentPosition":
                    _AJINDevice.GetCurrentPosition(axisNo);
                    break;
                case "CheckInside":
                    // The current position of axis 0 is read first and then passed with the target
                    // 0 to CheckInside.
                    _AJINDevice.CheckInside(subTeachPos, _AJINDevice.GetCurrentPosition(axisNo));
                    break;
                case "ReadInMotion":
                    _AJINDevice.ReadInMotion(axisNo);
                    break;
            }
        }

        private void PerformCmdTestDevice_OCT(object commandParameter)
        {
            string commandID = (string)commandParameter;
            switch (commandID)
            {
                case "AddWorkPieceID":
                    // Each OCT call is made with fixed test arguments.
                    _OCT.AddWorkPieceID("1");
                    break;
                case "SetProgram":
                    _OCT.SetProgram(1);
                    break;
                case "GetRemoteControl":
                    _OCT.GetRemoteControl();
                    break;
                case "SetRemoteControl":
                    _OCT.SetRemoteControl(2);
                    break;
                case "EnterRemoteMode":
                    _OCT.EnterRemoteMode(30000);
                    break;
                case "SaveMetaData":
                    break;
            }
        }
    }
}
