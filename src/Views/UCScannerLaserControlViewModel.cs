/*
 * Backs a scanner and laser control view by turning commands into calls on a Scanner, a Laser and
 * a teaching-run sequence, and by polling scanner state into bindable properties. The view's
 * visibility command starts and stops a 100 ms dispatcher timer. Each tick of that timer reads the
 * encoder, field-out bits and list-busy bits. Laser shots run one of two ways, picked by
 * IsUseLaserAutoOffChecked. With it set, a single dot at the current scanner position is handed to
 * the teaching-run sequence through scanner parameter slot 127. With it cleared, calibrated analog
 * outputs are written and the laser signal is left on until the off command.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraLaser;
using AuroraLaserScanner;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WeldingCommon.Models;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;

namespace WeldingCommon.Views
{
    /// <summary>
    /// Holds the bound power, pulse, on-the-fly and encoder-monitor values, and the commands that
    /// act on them; all device handles are resolved once in the constructor.
    /// </summary>
    public class UCScannerLaserControlViewModel : NotifyPropertyChangedBase
    {
        private readonly Logger Log = new Logger("UCScannerLaserControlViewModel");

        private readonly IAuroraEnvironment _Aurora;
        private readonly LaserConfig _LaserConfig;
        private readonly Scanner _Scanner;
        private readonly Laser _Laser;
        private readonly ScannerConfig _ScannerConfig;

        private double _LaserPower1Percent;
        public double LaserPower1Percent { get => _LaserPower1Percent; set => SetProperty(ref _LaserPower1Percent, value); }
        private double _LaserPower2Percent;
        public double LaserPower2Percent { get => _LaserPower2Percent; set => SetProperty(ref _LaserPower2Percent, value); }
        private double _LaserPower1Watt;
        public double LaserPower1Watt { get => _LaserPower1Watt; set => SetProperty(ref _LaserPower1Watt, value); }
        private double _LaserPower2Watt;
        public double LaserPower2Watt { get => _LaserPower2Watt; set => SetProperty(ref _LaserPower2Watt, value); }
        private uint _LaserPeriod;
        public uint LaserPeriod { get => _LaserPeriod; set => SetProperty(ref _LaserPeriod, value); }
        private uint _LaserPulseWidth;
        public uint LaserPulseWidth { get => _LaserPulseWidth; set => SetProperty(ref _LaserPulseWidth, value); }
        private bool _IsUseLaserAutoOffChecked;
        public bool IsUseLaserAutoOffChecked { get => _IsUseLaserAutoOffChecked; set => SetProperty(ref _IsUseLaserAutoOffChecked, value); }
        private double _LaserOnTime;
        public double LaserOnTime { get => _LaserOnTime; set => SetProperty(ref _LaserOnTime, value); }
        private string _BusyStatus;
        public string BusyStatus { get => _BusyStatus; set => SetProperty(ref _BusyStatus, value); }

        /// <summary>
        /// Last list seen busy by the monitor: 0 before any, then 1 or 2; it is not reset when the
        /// scanner goes idle.
        /// </summary>
        int _BeforeBusyList = 0;
        /// <summary>
        /// Counts transitions into a busy list; it is copied to ListInterationCount on each tick,
        /// so a reset shows up one tick later.
        /// </summary>
        int _ListIterationCount = 0;
        private int _ListInterationCount;
        public int ListInterationCount { get => _ListInterationCount; set => SetProperty(ref _ListInterationCount, value); }

        private double _RotateCenterX;
        public double RotateCenterX { get => _RotateCenterX; set => SetProperty(ref _RotateCenterX, value); }
        private double _RotateCenterY;
        public double RotateCenterY { get => _RotateCenterY; set => SetProperty(ref _RotateCenterY, value); }

        private double _EncoderResolution;
        public double EncoderResolution { get => _EncoderResolution; set => SetProperty(ref _EncoderResolution, value); }

        private double _EncoderValueAxisX;
        public double EncoderValueAxisX { get => _EncoderValueAxisX; set => SetProperty(ref _EncoderValueAxisX, value); }
        private double _EncoderValueAxisY;
        public double EncoderValueAxisY { get => _EncoderValueAxisY; set => SetProperty(ref _EncoderValueAxisY, value); }
        private double _EncoderValueRotate;
        public double EncoderValueRotate { get => _EncoderValueRotate; set => SetProperty(ref _EncoderValueRotate, value); }
        private double _EncoderValueVelocity;
        public double EncoderValueVelocity { get => _EncoderValueVelocity; set => SetProperty(ref _EncoderValueVelocity, value); }
        private bool _IsFieldOutX;
        public bool IsFieldOutX { get => _IsFieldOutX; set => SetProperty(ref _IsFieldOutX, value); }
        private bool _IsFieldOutY;
        public bool IsFieldOutY { get => _IsFieldOutY; set => SetProperty(ref _IsFieldOutY, value); }

        private bool _IsUseMarkingOnTheFly;
        public bool IsUseMarkingOnTheFly { get => _IsUseMarkingOnTheFly; set => SetProperty(ref _IsUseMarkingOnTheFly, value); }

        /// <summary>
        /// Time and X encoder value from the previous tick; together they turn successive encoder
        /// reads into a velocity.
        /// </summary>
        private DateTime _LastEncRecordTime = DateTime.Now;
        private double _LastEncoderRecorded = 00;

        /// <summary>
        /// Shared by both simulate commands, so either command switches off a simulation that the
        /// other one started.
        /// </summary>
        private bool _ToggleSimulateEncoder = false;

        private readonly DispatcherTimer _MonitorTimer;

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_LaserShotOnPercent { get; }
        public ICommand CMD_LaserShotOff { get; }
        public ICommand CMD_ActivateOnTheFly { get; }
        public ICommand CMD_DeactivateOnTheFly { get; }

        public ICommand CMD_ResetEncoderValue { get; }

        public ICommand CMD_SimulateEncoder { get; }
        public ICommand CMD_SimulateEncoderXY { get; }

        public ICommand CMD_LaserShotOnWatt { get; }

        private ISequence _SeqTeachingRun;

        /// <summary>
        /// The laser is always looked up under the id "Laser", while the scanner comes from
        /// scannerId; device and config lookups use 'as' casts, so a wrong type yields null here.
        /// </summary>
        public UCScannerLaserControlViewModel(IAuroraEnvironment aurora, string scannerId, bool isUseMarkingOntheFly = false)
        {
            _Aurora = aurora;
            _Scanner = (_Aurora.DeviceManager[scannerId] as Scanner);
            _Laser = (_Aurora.DeviceManager["Laser"] as Laser);
            _LaserConfig = (_Aurora.DeviceManager.GetDeviceConfig(_Laser.DeviceId) as LaserConfig);
            _ScannerConfig = (_Aurora.DeviceManager.GetDeviceConfig(scannerId) as ScannerConfig);
            _SeqTeachingRun = _Aurora.SequenceEntry["SeqTeachingRun"];
            IsUseMarkingOnTheFly = isUseMarkingOntheFly;
            // Sets the default powers and pulse values before any command exists, so the first
            // shot uses those defaults.
            InitVariable();

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_LaserShotOnPercent = new DelegateCommand(PerformCmdLaserShotOnPercent);
            CMD_LaserShotOnWatt = new DelegateCommand(PerformCmdLaserShotOnWatt);
            CMD_LaserShotOff = new DelegateCommand(PerformCmdLaserShotOff);
            CMD_ActivateOnTheFly = new DelegateCommand(PerformCmdActivateOnTheFly);
            CMD_DeactivateOnTheFly = new DelegateCommand(PerformCmdDeactivateOnTheFly);
            CMD_ResetEncoderValue = new DelegateCommand(PerformCmdResetEncoderValue);
            CMD_SimulateEncoder = new DelegateCommand(PerformCmdSimulateEncoder);
            CMD_SimulateEncoderXY = new DelegateCommand(PerformCmdSimulateEncoderXY);


            // The timer is created stopped; only VisibleChanged starts it, so no polling runs
            // until the view reports that it is visible.
            _MonitorTimer = new DispatcherTimer();
            _MonitorTimer.Tick += OnMonitoring;
            _MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Defaults: 10% on channel 1, 300 W on channel 1, period 1 and pulse width 1000000;
        /// auto-off mode is on.
        /// </summary>
        private void InitVariable()
        {
            LaserPower1Percent = 10;
            LaserPower2Percent = 0;
            LaserPeriod = 1;
            LaserPulseWidth = 1000000;
            LaserPower1Watt = 300;
            LaserPower2Watt = 0;
            // Resets the velocity baseline so the first tick measures from here rather than from
            // field construction.
            _LastEncRecordTime = DateTime.Now;
            IsUseLaserAutoOffChecked = true;
        }

        private void VisibleChanged(object obj)
        {
            // The command parameter must be a boxed bool; unboxing anything else, including null,
            // throws.
            bool isVisible = (bool)obj;
            if (isVisible)
            {
                _MonitorTimer.Start();
            }
            else
            {
                _MonitorTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread every 100 ms while the view is visible, refreshing
        /// encoder, field-out and busy properties in a single pass.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if (!_Scanner.IsActivated)
            {
                Log.D($"[OnMonitoring] Check Scanner device Connect. {"ScannerLaserControl view OnMonitoring Stop"}");
                MessageUtil.ShowWarningToast($"Check Scanner device Connect.");
                // Stopping the timer ends the polling until the view sends another visible change.
                _MonitorTimer.Stop();
            }

            double encoderX = 0.0, encoderY = 0.0;

            if (_ScannerConfig.OnTheFlyCoordinate == eOntheFlyCoordinate.Fixed) // 절대 좌표계 사용.
            {
                _Scanner.GetEncoder(ref encoderX, ref encoderY); //절대 좌표 Encoder
            }
            else // 상대 좌표계 사용
            {
                _Scanner.GetEncoder(ref encoderX, ref encoderY, true); //상대 좌표 Encoder

            }

            // Velocity Calc
            var elapsed = DateTime.Now.Subtract(_LastEncRecordTime);
            _LastEncRecordTime = DateTime.Now;

            EncoderValueAxisX = encoderX;
            EncoderValueAxisY = encoderY;
            EncoderValueRotate = 0.0;
            EncoderValueVelocity = (encoderX - _LastEncoderRecorded) / elapsed.TotalSeconds;

            // Only X is kept as the baseline, so EncoderValueVelocity reflects X motion alone.
            _LastEncoderRecorded = encoderX;

            uint nStatus = 0;
            nStatus = _Scanner.GetMarkingInfo();

            // Bits 0x01 and 0x02 both mean X is out of field, and 0x04 and 0x08 mean Y is; for
            // example, nStatus 0x06 sets both flags to true.
            if ((nStatus & 0x01) == 0x01 || (nStatus & 0x02) == 0x02)
            {
                IsFieldOutX = true;
            }
            else
            {
                IsFieldOutX = false;
            }

            if ((nStatus & 0x04) == 0x04 || (nStatus & 0x08) == 0x08)
            {
                IsFieldOutY = true;
            }
            else
            {
                IsFieldOutY = false;
            }

            uint scannerStatus;
            scannerStatus = _Scanner.ReadStatus();
            string strRetStatus;
            uint nST_BUSY1 = scannerStatus & 0x10;
            uint nST_BUSY2 = scannerStatus & 0x20;

            // List 1 is checked first, so if both 0x10 and 0x20 are set the status reads "List1".
            if (nST_BUSY1 == 0x10)
            {
                strRetStatus = "List1";
                // Counts only changes of busy list: ticks reading List1, List1, List2, idle, List2
                // raise the count by 2, because an idle tick leaves _BeforeBusyList at 2.
                if (!(_BeforeBusyList == 1))
                {
                    _ListIterationCount++;
                }
                _BeforeBusyList = 1;
            }
            else if (nST_BUSY2 == 0x20)
            {
                strRetStatus = "List2";
                if (!(_BeforeBusyList == 2))
                {
                    _ListIterationCount++;
                }
                _BeforeBusyList = 2;
            }
            else
            {
                strRetStatus = "N/A";
            }
            BusyStatus = strRetStatus;
            ListInterationCount = _ListIterationCount;
        }

        /// <summary>
        /// Completion callback for the teaching run; a success toast shows only when the result
        /// carries a SeqTeachingRun_OutParam with Success set, and a null result or any other param
        /// shows the warning.
        /// </summary>
        private void OnCompleteMarkGrid(SequenceActionResult res)
        {
            if (res?.Param is SeqTeachingRun_OutParam sp)
            {
                if (sp.Success)
                {
                    Aurora.View.MessageUtil.ShowSuccessToast($"Success SeqMarkGrid");
                    return;
                }
            }

            MessageUtil.ShowWarningToast($"Fail SeqMarkGrid");
        }

        #region Command

        /// <summary>
        /// Auto-off mode fires a one-dot teaching run that ends by itself; manual mode writes the
        /// outputs and leaves the laser signal on until PerformCmdLaserShotOff.
        /// </summary>
        private void PerformCmdLaserShotOnPercent(object obj)
        {
            // The guards run in order (scanner busy, laser not ready, sequence already starting,
            // no recipe model), and the first one that fails aborts with a toast.
            if (IsUseLaserAutoOffChecked)
            {
                if (_Scanner.GetBusyStatus())
                {
                    MessageUtil.ShowWarningToast($"Laser, Scanner is busy.");
                    return;
                }
                if (!_Laser.GetLaserReady())
                {
                    MessageUtil.ShowWarningToast($"Laser, Check Laser Ready status.");
                    return;
                }
                if (_SeqTeachingRun.RunState == SequenceRunState.Starting)
                {
                    MessageUtil.ShowWarningToast(string.Format("이미 시퀀스가 Start 상태입니다.", "Laser On"), Log);
                    return;
                }
                var m = EquipmentSpecificModelUtil.GetCurrentRecipeEquipmentSpecificModel();
                if (m.model == null)
                {
                    MessageUtil.ShowWarningToast(string.Format("선택된 model 이 없습니다.", "Laser On"));
                    return;
                }

                // Blow intervals stay 0 unless the model uses blow, so the sequence gets zero
                // timings when blow is off.
                int intervalTimeBlowOn = 0;
                int intervalTimeBlowOff = 0;

                if (m.model.UseBlow)
                {
                    intervalTimeBlowOn = m.model.IntervalTimeBlowOn;
                    intervalTimeBlowOff = m.model.IntervalTimeBlowOff;
                }

                var para = new SeqTeachingRun_InitParam
                {
                    IsUseExternalObjects = true,
                    ExternalObjects = CreateDotForLaserOn(),
                    UseStream = m.model.UseStream,
                    UseBlow = m.model.UseBlow,
                    IntervalTimeBlowOn = intervalTimeBlowOn,
                    IntervalTimeBlowOff = intervalTimeBlowOff,
                    NeedSetLaserTiming = true,
                };
                _SeqTeachingRun.Start(para, OnCompleteMarkGrid, isShowTaskDialog: true);
            }
            else
            {
                LaserPowerCalParam powerCalParam = Status.AuroraEnv.SettingEntry["LaserPowerCalParam"] as LaserPowerCalParam;
                float wp1 = 0f;
                float wp2 = 0f;
                // Reloads both calibration CSV files on every manual shot before converting.
                powerCalParam.Initialize(powerCalParam.PowerCalibrationCenterBeamCSVFile, powerCalParam.PowerCalibrationRingBeamCSVFile);

                // V30E converts channel 1 only, so wp2 stays 0 and output 2 is written as 0; the
                // other types convert both channels.
                if (_LaserConfig.TruFiberType == AuroraLaser.eTruFiberType.V30E)
                {
                    // The calibrated value is multiplied by ten before output; for example, a
                    // result of 2.5 is written as 25.
                    wp1 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower1Percent, 1) * 10;
                }
                else if (_LaserConfig.TruFiberType == AuroraLaser.eTruFiberType.V30EDual)
                {
                    wp1 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower1Percent, 1) * 10;
                    wp2 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower2Percent, 2) * 10;
                }
                else if (_Laser.Config.TruFiberType == AuroraLaser.eTruFiberType.V66T)
                {
                    wp1 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower1Percent, 1) * 10;
                    wp2 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower2Percent, 2) * 10;
                }
                else
                {
                    wp1 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower1Percent, 1) * 10;
                    wp2 = (float)powerCalParam.CalibratePercentToMeasuredVoltage(LaserPower2Percent, 2) * 10;
                }
                // This blocks the calling thread for 50 ms before the outputs are written.
                System.Threading.Thread.Sleep(50);
                _Scanner.WriteDA(1, wp1, eFunctionType._AO);
                _Scanner.WriteDA(2, wp2, eFunctionType._AO);
                // LaserPeriod is multiplied by 1000, so the default period of 1 is passed as 1000,
                // together with the pulse width unchanged.
                _Scanner.SetLaserPulseCtrl(LaserPeriod * 1000, LaserPulseWidth);
                _Scanner.LaserSignalOn();
            }

        }

        /// <summary>
        /// Same flow as the percent shot, with watt calibration. In auto-off mode the dot's power
        /// is taken from the watt fields.
        /// </summary>
        private void PerformCmdLaserShotOnWatt(object obj)
        {
            // Same guards and sequence parameters as the percent shot; the difference lies only in
            // how the slot 127 powers and the manual outputs are computed.
            if (IsUseLaserAutoOffChecked)
            {
                if (_Scanner.GetBusyStatus())
                {
                    MessageUtil.ShowWarningToast($"Laser, Scanner is busy.");
                    return;
                }
                if (!_Laser.GetLaserReady())
                {
                    MessageUtil.ShowWarningToast($"Laser, Check Laser Ready status.");
                    return;
                }
                if (_SeqTeachingRun.RunState == SequenceRunState.Starting)
                {
                    MessageUtil.ShowWarningToast(string.Format("이미 시퀀스가 Start 상태입니다.", "Laser On"), Log);
                    return;
                }
                var m = EquipmentSpecificModelUtil.GetCurrentRecipeEquipmentSpecificModel();
                if (m.model == null)
                {
                    MessageUtil.ShowWarningToast(string.Format("선택된 model 이 없습니다.", "Laser On"));
                    return;
                }

                int intervalTimeBlowOn = 0;
                int intervalTimeBlowOff = 0;

                if (m.model.UseBlow)
                {
                    intervalTimeBlowOn = m.model.IntervalTimeBlowOn;
                    intervalTimeBlowOff = m.model.IntervalTimeBlowOff;
                }

                // Building para calls CreateDotForLaserOn, which overwrites slot 127 with
                // percent-based powers; the watt values must be written after this, or they would
                // be lost.
                var para = new SeqTeachingRun_InitParam
                {
                    IsUseExternalObjects = true,
                    ExternalObjects = CreateDotForLaserOn(),
                    UseStream = m.model.UseStream,
                    UseBlow = m.model.UseBlow,
                    IntervalTimeBlowOn = intervalTimeBlowOn,
                    IntervalTimeBlowOff = intervalTimeBlowOff,
                    NeedSetLaserTiming = true,
                };

                // Slot 127 is read, its two powers are replaced with the watt fields truncated to
                // uint (300.7 becomes 300), and it is written back before the sequence starts.
                var wattParam = ScannerCanvasUserCtrl.ScannerParams[127];
                wattParam.LaserPower1 = (uint)LaserPower1Watt;
                wattParam.LaserPower2 = (uint)LaserPower2Watt;
                ScannerCanvasUserCtrl.ScannerParams[127] = wattParam;

                _SeqTeachingRun.Start(para, OnCompleteMarkGrid, isShowTaskDialog: true);
            }
            else
            {
                LaserPowerCalParam powerCalParam = Status.AuroraEnv.SettingEntry["LaserPowerCalParam"] as LaserPowerCalParam;
                float wp1 = 0f;
                float wp2 = 0f;
                // Calibration tables are reloaded here too, and the type branches below mirror the
                // percent shot but call the watt conversion.
                powerCalParam.Initialize(powerCalParam.PowerCalibrationCenterBeamCSVFile, powerCalParam.PowerCalibrationRingBeamCSVFile);

                if (_LaserConfig.TruFiberType == AuroraLaser.eTruFiberType.V30E)
                {
                    wp1 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower1Watt, 1) * 10;
                }
                else if (_LaserConfig.TruFiberType == AuroraLaser.eTruFiberType.V30EDual)
                {
                    wp1 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower1Watt, 1) * 10;
                    wp2 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower2Watt, 2) * 10;
                }
                else if (_Laser.Config.TruFiberType == AuroraLaser.eTruFiberType.V66T)
                {
                    wp1 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower1Watt, 1) * 10;
                    wp2 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower2Watt, 2) * 10;
                }
                else
                {
                    // For laser types not matched above, this path also uses the watt values.
                    wp1 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower1Watt, 1) * 10;
                    wp2 = (float)powerCalParam.CalibrateWattToMeasuredVoltage(LaserPower2Watt, 2) * 10;
                }
                System.Threading.Thread.Sleep(50);
                _Scanner.WriteDA(1, wp1, eFunctionType._AO);
                _Scanner.WriteDA(2, wp2, eFunctionType._AO);
                // Pulse control and signal-on follow the analog writes, so the new power levels
                // are already on the outputs when the laser is switched on.
                _Scanner.SetLaserPulseCtrl(LaserPeriod * 1000, LaserPulseWidth);
                _Scanner.LaserSignalOn();
            }
        }

        /// <summary>
        /// The off path mirrors the mode in use: auto-off stops the running list execution, manual
        /// drops the laser signal; both then apply SetStandby(10, 0).
        /// </summary>
        private void PerformCmdLaserShotOff(object obj)
        {
            if (IsUseLaserAutoOffChecked)
            {
                _Scanner.StopExecution();
            }
            else
            {
                _Scanner.LaserSignalOff();
            }
            _Scanner.SetStandby(10, 0);
        }

        private void PerformCmdResetEncoderValue(object obj)
        {
            try
            {
                // Errors from the encoder reset are shown as a toast rather than thrown; the list
                // counter is cleared only if the reset call returns normally.
                _Scanner.InitFly2D(0, 0);
                _ListIterationCount = 0;
            }
            catch (Exception e)
            {
                MessageUtil.ShowErrorToast(e.Message ?? "");
            }
        }

        /// <summary>
        /// Sets the rotate center outside the list, then brackets fly-rotate, laser timing, standby
        /// and a laser-on of LaserOnTime between SetStartList and SetEndList for list 1, and
        /// executes that list.
        /// </summary>
        private void PerformCmdActivateOnTheFly(object obj)
        {
            _Scanner.SetRotateCenter(RotateCenterX, RotateCenterY);
            _Scanner.SetStartList(eListNo._List1);
            _Scanner.SetFlyRotate(EncoderResolution);
            _Scanner.SetLaserTiming(10, 100, 100);
            _Scanner.SetStandby(10, 0);
            _Scanner.LaserOnList(LaserOnTime);
            _Scanner.SetEndList();
            _Scanner.ExecuteList(eListNo._List1);
        }

        /// <summary>
        /// Uses the same list-1 bracket with only Fly_Return inside, then executes the list.
        /// </summary>
        private void PerformCmdDeactivateOnTheFly(object obj)
        {
            _Scanner.SetStartList(eListNo._List1);
            _Scanner.Fly_Return();
            _Scanner.SetEndList();
            _Scanner.ExecuteList(eListNo._List1);
        }

        private void PerformCmdSimulateEncoder(object obj)
        {
            // Alternates between mode 1 and 0 on each press; if the XY simulation is running, this
            // press sends 0 and does not switch to mode 1.
            if (_ToggleSimulateEncoder)
            {
                _Scanner.SimulateEncoder(0);
                _ToggleSimulateEncoder = false;
            }
            else
            {
                _ToggleSimulateEncoder = true;
                _Scanner.SimulateEncoder(1);
            }
        }

        private void PerformCmdSimulateEncoderXY(object obj)
        {
            // Same toggle as PerformCmdSimulateEncoder but starts mode 3; the shared flag means a
            // press during any running simulation turns it off.
            if (_ToggleSimulateEncoder)
            {
                _Scanner.SimulateEncoder(0);
                _ToggleSimulateEncoder = false;
            }
            else
            {
                _ToggleSimulateEncoder = true;
                _Scanner.SimulateEncoder(3);
            }
        }


        /// <summary>
        /// Builds a one-element draw list: a dot at the scanner's current XY position that uses
        /// parameter slot 127, after filling that slot with fixed speeds and delays and with
        /// LaserOnTime as the spot shot time.
        /// </summary>
        private List<IDrawObject> CreateDotForLaserOn()
        {
            var set = Status.AuroraEnv.SettingEntry["LaserPowerCalParam"] as LaserPowerCalParam;

            var param = new ScannerParam();

            // Percent is scaled to the maximum power and truncated to uint; 10% gives a tenth of
            // MaxCenterPower, and the ring channel uses MaxRingPower the same way.
            param.LaserPower1 = (uint)((LaserPower1Percent / 100) * LaserPowerCalParam.MaxCenterPower);
            param.LaserPower2 = (uint)((LaserPower2Percent / 100) * LaserPowerCalParam.MaxRingPower);

            param.MarkSpeed = 200;
            param.JumpSpeed = 1000;
            param.SpotShotTime = LaserOnTime;
            param.LaserFrequency = 1000;
            param.LaserPulseDuration = 1000;
            param.MarkDelay = 200;
            param.JumpDelay = 200;
            param.PolygonDelay = 200;

            // Slot 127 is shared with the watt shot, which overwrites its powers after this call.
            ScannerCanvasUserCtrl.ScannerParams[127] = param;

            var dot = new Dot();
            double x, y;
            // The dot is placed at the position the scanner reports now, so the shot fires where
            // the beam currently points.
            _Scanner.GetXYPos(out x, out y);
            dot.P1 = new UnitPoint(x, y);
            dot.Enabled = true;
            dot.Selected = true;
            // Must match the slot written above, or the dot would mark with another parameter set.
            dot.ScannerParamNo = 127;
            List<IDrawObject> obj = new List<IDrawObject>();
            obj.Add(dot);
            return obj;
        }

        #endregion Command
    }
}
