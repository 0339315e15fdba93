using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace WeldingCommon.Views
{
    class UCSingleAxisStatusViewModel : NotifyPropertyChangedBase
    {
        IDeviceManager DeviceManager;
        DispatcherTimer MonitorTimer;
        bool _MonitorErrorShown;

        /// <summary>
        /// Motor ID 리스트
        /// </summary>
        List<string> _MotorIDList;
        /// <summary>
        /// Motor ID 리스트
        /// </summary>
        public List<string> MotorIDList { get => _MotorIDList; set => SetProperty(ref _MotorIDList, value); }


        /// <summary>
        /// SelectedMotorID
        /// </summary>
        string _SelectedMotorID;
        /// <summary>
        /// SelectedMotorID
        /// </summary>
        public string SelectedMotorID { get => _SelectedMotorID; set => SetProperty(ref _SelectedMotorID, value); }


        /// <summary>
        /// 모터 서보온 오프 상태
        /// </summary>
        bool _bMotorServoOnOffStatus;
        /// <summary>
        /// 모터 서보온 오프 상태
        /// </summary>
        public bool bMotorServoOnOffStatus { get => _bMotorServoOnOffStatus; set => SetProperty(ref _bMotorServoOnOffStatus, value); }


        /// <summary>
        /// 모터 서보온 오프 상태 문자열
        /// </summary>
        string _strMotorServoOnOffStatus;
        /// <summary>
        /// 모터 서보온 오프 상태 문자열
        /// </summary>
        public string strMotorServoOnOffStatus { get => _strMotorServoOnOffStatus; set => SetProperty(ref _strMotorServoOnOffStatus, value); }


        /// <summary>
        /// 모터 알람 상태
        /// </summary>
        bool _MotorAlarmStatus;
        /// <summary>
        /// 모터 알람 상태
        /// </summary>
        public bool MotorAlarmStatus { get => _MotorAlarmStatus; set => SetProperty(ref _MotorAlarmStatus, value); }

        /// <summary>
        /// 모터 Motion 상태
        /// </summary>
        bool _MotorInMotion;
        /// <summary>
        /// 모터 Motion 상태
        /// </summary>
        public bool MotorInMotion { get => _MotorInMotion; set => SetProperty(ref _MotorInMotion, value); }


        /// <summary>
        /// 모터 In-Position 상태
        /// </summary>
        bool _MotorInPosition;
        /// <summary>
        /// 모터 In-Position 상태
        /// </summary>
        public bool MotorInPosition { get => _MotorInPosition; set => SetProperty(ref _MotorInPosition, value); }

        /// <summary>
        /// 모터 홈 상태
        /// </summary>
        bool _MotorHomeStatus;
        /// <summary>
        /// 모터 홈 상태
        /// </summary>
        public bool MotorHomeStatus { get => _MotorHomeStatus; set => SetProperty(ref _MotorHomeStatus, value); }


        /// <summary>
        /// 모터 +리밋 상태
        /// </summary>
        bool _MotorPlusLimitStatus;
        /// <summary>
        /// 모터 +리밋 상태
        /// </summary>
        public bool MotorPlusLimitStatus { get => _MotorPlusLimitStatus; set => SetProperty(ref _MotorPlusLimitStatus, value); }


        /// <summary>
        /// 모터 -리밋 상태
        /// </summary>
        bool _MotorMinusLimitStatus;
        /// <summary>
        /// 모터 -리밋 상태
        /// </summary>
        public bool MotorMinusLimitStatus { get => _MotorMinusLimitStatus; set => SetProperty(ref _MotorMinusLimitStatus, value); }


        /// <summary>
        /// 모터 비상정지 상태
        /// </summary>
        bool _MotorEmergencyStop;
        /// <summary>
        /// 모터 비상정지 상태
        /// </summary>
        public bool MotorEmergencyStop { get => _MotorEmergencyStop; set => SetProperty(ref _MotorEmergencyStop, value); }


        /// <summary>
        /// 모터 알람 코드
        /// </summary>
        string _AlarmCode;
        /// <summary>
        /// 모터 알람 코드
        /// </summary>
        public string AlarmCode { get => _AlarmCode; set => SetProperty(ref _AlarmCode, value); }


        /// <summary>
        /// 모터 타겟 위치
        /// </summary>
        double _TargetPos;
        /// <summary>
        /// 모터 타겟 위치
        /// </summary>
        public double TargetPos { get => _TargetPos; set => SetProperty(ref _TargetPos, value); }


        /// <summary>
        /// 모터 현재 위치
        /// </summary>
        double _ActualPos;
        /// <summary>
        /// 모터 현재 위치
        /// </summary>
        public double ActualPos { get => _ActualPos; set => SetProperty(ref _ActualPos, value); }

        /// <summary>
        /// 모터 위치 오차
        /// </summary>
        double _PosError;
        /// <summary>
        /// 모터 위치 오차
        /// </summary>
        public double PosError { get => _PosError; set => SetProperty(ref _PosError, value); }


        /// <summary>
        /// 모터 속도
        /// </summary>
        double _Velocity;
        /// <summary>
        /// 모터 속도
        /// </summary>
        public double Velocity { get => _Velocity; set => SetProperty(ref _Velocity, value); }

        /// <summary>
        /// UCAxisStatus Visible Changed
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }


        public ICommand CMD_INCCOMBOMOTORID { get; }
        public ICommand CMD_DECCOMBOMOTORID { get; }
        public ICommand CMD_ServoOnOff { get; }
        public ICommand CMD_ResetAlarm { get; }


        public UCSingleAxisStatusViewModel(IAuroraEnvironment aurora)
        {
            DeviceManager = aurora.DeviceManager;
            MotorIDList = new List<string>() { "Welding Y1", "Welding Z" };
            // MotorIDList is never empty here, so index 0 exists; the poll looks each ID up in the
            // device manager by this exact string.
            SelectedMotorID = MotorIDList[0];
            // Initial label before the first poll; it names the action, so "Servo Off" here does
            // not mean the servo is on.
            strMotorServoOnOffStatus = "Servo Off";

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_INCCOMBOMOTORID = new DelegateCommand(IncreaseComboMotorID);
            CMD_DECCOMBOMOTORID = new DelegateCommand(DecreaseComboMotorID);
            CMD_ServoOnOff = new DelegateCommand(MotorServoOnOff);
            CMD_ResetAlarm = new DelegateCommand(MotorResetAlarm);


            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            // 100 ms poll; the timer is started and stopped only by VisibleChanged.
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Timer tick handler, runs on the dispatcher thread only while the view is visible,
        /// refreshing every bound status from the selected motor.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            try
            {
                BaseMotor motor = GetComboSelectedBaseMotor();
                if (motor != null)
                {
                    // The label names the action the toggle button will perform, not the current
                    // state: a servo that is on shows "Servo Off" and vice versa, matching
                    // MotorServoOnOff.
                    if (motor.IsServoOn()) { bMotorServoOnOffStatus = true; strMotorServoOnOffStatus = "Servo Off"; }
                    else { bMotorServoOnOffStatus = false; strMotorServoOnOffStatus = "Servo On"; }

                    if (motor.IsAlarm()) { MotorAlarmStatus = true; AlarmCode = motor.GetLastAlarm().ToString(); }
                    else { MotorAlarmStatus = false; AlarmCode = "No Alarm"; }

                    if (motor.IsMoving()) MotorInMotion = true;
                    else MotorInMotion = false;

                    if (IsMotorInPosition(motor)) MotorInPosition = true;
                    else MotorInPosition = false;

                    if (motor.IsHomeCompleted()) MotorHomeStatus = true;
                    else MotorHomeStatus = false;

                    // These three flags are set to false on every tick and never read from the
                    // motor.
                    MotorPlusLimitStatus = false;
                    MotorMinusLimitStatus = false;
                    MotorEmergencyStop = false;

                    Velocity = motor.GetVelocity();
                }
                else AlarmCode = "No Alarm";
                _MonitorErrorShown = false;
            }
            catch (Exception ex)
            {
                // Runs on the UI thread every 100 ms, so an error that keeps recurring shows one
                // message box until a later tick succeeds.
                if (_MonitorErrorShown) return;
                _MonitorErrorShown = true;
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void IncreaseComboMotorID(object obj)
        {
            try
            {
                // IndexOf returns -1 when the selection is not in the list, which steps to index
                // 0.
                int i = MotorIDList.IndexOf(SelectedMotorID);
                // Clamps at the last entry instead of wrapping around.
                if (i >= MotorIDList.Count - 1) i = MotorIDList.Count - 1;
                else i++;
                SelectedMotorID = MotorIDList[i];
            }
            catch { }
        }

        private void DecreaseComboMotorID(object obj)
        {
            try
            {
                int i = MotorIDList.IndexOf(SelectedMotorID);
                // Clamps at the first entry, also when IndexOf returns -1.
                if (i < 1) i = 0;
                else i--;
                SelectedMotorID = MotorIDList[i];
            }
            catch { }
        }
        private void MotorServoOnOff(object obj)
        {
            try
            {
                BaseMotor motor = GetComboSelectedBaseMotor();
                if (motor != null)
                {
                    // Toggles based on the state read now, not on the last polled
                    // bMotorServoOnOffStatus, so a stale display cannot send the wrong command.
                    if (motor.IsServoOn()) motor.ServoOn(false);
                    else motor.ServoOn(true);
                }
            }
            catch { }
        }

        private void MotorResetAlarm(object obj)
        {
            try
            {
                BaseMotor motor = GetComboSelectedBaseMotor();
                if (motor != null)
                {
                    // ClearAlarm is only sent when an alarm is active.
                    if (motor.IsAlarm()) { motor.ClearAlarm(); }
                }
            }
            catch { }
        }
        private void VisibleChanged(object obj)
        {
            // The command parameter must be a bool; any other value throws here since this handler
            // has no try block.
            bool bVisibleStatus = (bool)obj;
            if (bVisibleStatus)
            {
                MonitorTimer.Start();
            }
            else
            {
                MonitorTimer.Stop();
            }
        }
        private BaseMotor GetComboSelectedBaseMotor()
        {
            // Returns null when the device exists but is not a BaseMotor; callers treat null as
            // "skip".
            return DeviceManager[SelectedMotorID] as BaseMotor;
        }
       
        private bool IsMotorInPosition(string motorID)
        {
            BaseMotor motor = DeviceManager[motorID] as BaseMotor;
            return IsMotorInPosition(motor);
        }

        private bool IsMotorInPosition(BaseMotor motor)
        {
            // A null motor is reported as not in position and leaves the position values
            // untouched.
            if (motor == null) return false;
            double tol = 0.001;
            // This in-position check also writes ActualPos, TargetPos and PosError, so the poll
            // refreshes the position readout only through this call; removing or short-circuiting
            // it leaves those values stale.
            ActualPos = motor.GetCurrentPosition();
            TargetPos = motor.GetTargetPosition();
            PosError = TargetPos - ActualPos;
            // In position means stopped and within 0.001 of the target, e.g. target 10.0 and
            // actual 9.9995 gives error 0.0005 and counts; a moving axis never counts even when
            // the error is zero.
            if (!motor.IsMoving() && Math.Abs(PosError) < tol) return true;
            else return false;
        }
    }
}
