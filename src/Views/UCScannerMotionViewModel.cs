/*
 * Backs a scanner jog panel. It polls the scanner's XY position and busy state every 100 ms while
 * the view is visible, and it turns jog and commanded-position requests into laser-off jumps. Each
 * move is first refused if the sequence registered as SeqAutoRun is busy. It is then checked
 * against limits centred on zero, derived from the scanner config's scan size. Finally it runs at
 * the configured jump speed times the selected rate, after which the speed is set back to the base
 * value. Speed and ABS/REL mode are plain fields changed by commands before a move uses them.
 */
using System;
using Aurora;
using Aurora.Api;
using Aurora.View;
using AuroraLaser;
using AuroraLaserScanner;
using System.Windows.Input;
using System.Windows.Threading;
using DB;

namespace WeldingCommon.Views
{
    /// <summary>
    /// Representation of the view model for UCScannerMotion.xaml
    /// </summary>
    public class UCScannerMotionViewModel : NotifyPropertyChangedBase
    {        
        #region m_variable



        private readonly IAuroraEnvironment _Aurora;

        private readonly Scanner _Scanner;

        private readonly Laser _Laser;

        /// <summary>
        /// Supplies ScanXSize and ScanYSize for the limits, and the base JumpSpeed that each move
        /// restores afterwards.
        /// </summary>
        private readonly ScannerConfig _ScannerConfig;

		private readonly Logger Log = new Logger("UCScannerMotionViewModel");

		/// <summary>
		/// This is the last position read by the monitor timer, and jog and relative limit checks
		/// add offsets to this cached value rather than to a fresh read.
		/// </summary>
		private double _ScannerXPos;

        public double ScannerXPos
        {
            get { return _ScannerXPos; }
            set { SetProperty(ref _ScannerXPos, value); }
        }

        private double _ScannerYPos;

        public double ScannerYPos
        {
            get { return _ScannerYPos; }
            set { SetProperty(ref _ScannerYPos, value); }
        }

        private bool _IsScannerBusy;

        public bool IsScannerBusy
        {
            get { return _IsScannerBusy; }
            set { SetProperty(ref _IsScannerBusy, value); }
        }

        /// <summary>
        /// Jog distance for each Left/Right/Up/Down command; MoveJogXYPos applies the sign.
        /// </summary>
        private double _StepValue;

        public double StepValue
        {
            get { return _StepValue; }
            set { SetProperty(ref _StepValue, value); }
        }

        private double _CommandPosX;

        public double CommandPosX
        {
            get { return _CommandPosX; }
            set { SetProperty(ref _CommandPosX, value); }
        }

        private double _CommandPosY;

        public double CommandPosY
        {
            get { return _CommandPosY; }
            set { SetProperty(ref _CommandPosY, value); }
        }

        /// <summary>
        /// All four limits stay 0 until the view first becomes visible, so before then
        /// CheckOverLimitPos rejects every target except exactly (0,0).
        /// </summary>
        private double _CommandPosLimitMinX;

        public double CommandPosLimitMinX
        {
            get { return _CommandPosLimitMinX; }
            set { SetProperty(ref _CommandPosLimitMinX, value); }
        }

        private double _CommandPosLimitMaxX;

        public double CommandPosLimitMaxX
        {
            get { return _CommandPosLimitMaxX; }
            set { SetProperty(ref _CommandPosLimitMaxX, value); }
        }

        private double _CommandPosLimitMinY;

        public double CommandPosLimitMinY
        {
            get { return _CommandPosLimitMinY; }
            set { SetProperty(ref _CommandPosLimitMinY, value); }
        }

        private double _CommandPosLimitMaxY;

        public double CommandPosLimitMaxY
        {
            get { return _CommandPosLimitMaxY; }
            set { SetProperty(ref _CommandPosLimitMaxY, value); }
        }

        /// <summary>
        /// Multiplier on the configured jump speed: 0.5, 1.0 or 1.5, starting at 1.0.
        /// </summary>
        private double _VelocityRate;

        /// <summary>
        /// Decides whether MoveCommandXYPos treats CommandPosX/Y as absolute targets or as offsets.
        /// </summary>
        private eMotionMode _MotionMode;

		/// <summary>
		/// Started and stopped only by VisibleChanged, so polling happens only while the view is
		/// shown.
		/// </summary>
		private readonly DispatcherTimer _MonitorTimer;

		#endregion

		#region m_Command

		public ICommand CMD_VisibleChanged { get; }

		public ICommand CMD_SpeedChanged { get; }

		public ICommand CMD_MotionModeChanged { get; }

		public ICommand CMD_JogMove { get; }

		public ICommand CMD_CommandPosMove { get; }

		#endregion

		public UCScannerMotionViewModel(IAuroraEnvironment aurora, string scannerId)
		{
			_Aurora = aurora;
			_Scanner = _Aurora.DeviceManager[scannerId] as Scanner;
			_Laser = _Aurora.DeviceManager["Laser"] as Laser;
			// The config is looked up with the same scannerId as the device.
			_ScannerConfig = _Aurora.DeviceManager.GetDeviceConfig(scannerId) as ScannerConfig;

			InitVariable();

			CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
			CMD_SpeedChanged = new DelegateCommand(PerformCmdSpeedChanged);
            CMD_MotionModeChanged = new DelegateCommand(PerformCmdMotionModeChanged);
            CMD_JogMove = new DelegateCommand(PerformCmdJogMove);
            CMD_CommandPosMove = new DelegateCommand(PerformCmdCommandPosMove);

			// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so
			// OnMonitoring sets the bound properties on that thread.
			_MonitorTimer = new DispatcherTimer();
			_MonitorTimer.Tick += OnMonitoring;
			_MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
		}

		private void InitVariable()
        {
            _VelocityRate = 1.0; //Default
            _MotionMode = eMotionMode.ABS; //Default
        }

        private void VisibleChanged(object obj)
        {
            // The command parameter must be a boxed bool. Limits are recomputed on every show, so
            // they follow the current ScannerConfig sizes.
            bool isVisible = (bool)obj;
            if(isVisible == true)
            {
                Init_XYLimitPos();
				_MonitorTimer.Start();
            }
            else
            {
				_MonitorTimer.Stop();
            }
        }

        private void Init_XYLimitPos()
        {
			// Example: a ScanXSize of 60 gives an X range of -30 to 30.
			CommandPosLimitMinX = (-1 * _ScannerConfig.ScanXSize) / 2;
			CommandPosLimitMaxX = (_ScannerConfig.ScanXSize) / 2;
			CommandPosLimitMinY = (-1 * _ScannerConfig.ScanYSize) / 2;
			CommandPosLimitMaxY = (_ScannerConfig.ScanYSize) / 2;
		}

        private void OnMonitoring(object sender, EventArgs e)
        {
			// When the scanner is missing or not activated, the display falls back to (0,0) and
			// not busy.
			if(_Scanner != null && _Scanner.IsActivated)
			{
				_Scanner.GetXYPos(out double x, out double y);
				ScannerXPos = x;
				ScannerYPos = y;

				IsScannerBusy = _Scanner.GetBusyStatus();
			}
			else
			{
                ScannerXPos = 0;
                ScannerYPos = 0;
				IsScannerBusy = false;
			}
            
		}

		private void PerformCmdSpeedChanged(object commandParameter)
        {
            // Unrecognised strings leave the current rate unchanged; the same holds for the mode
            // command below.
            string strSpeedValue = (string)commandParameter;
            switch(strSpeedValue)
            {
                case "Low":
                    _VelocityRate = 0.5;
                    break;
                case "Mid":
                    _VelocityRate = 1.0;
                    break;
                case "High":
                    _VelocityRate = 1.5;
                    break;
            }
        }

        private void PerformCmdMotionModeChanged(object commandParameter)
        {
            string strMotionMode = (string)commandParameter;
            
            switch(strMotionMode)
            {
                case "ABS":
                    _MotionMode = eMotionMode.ABS;
                    break;
                case "REL":
                    _MotionMode = eMotionMode.REL;
                    break;
            }
        }

        private void PerformCmdJogMove(object commandParameter)
        {
            // Manual jogs are refused while the automatic sequence is running so they cannot
            // disturb an ongoing weld. The machine's setup registers its auto run under
            // CommonSequenceIds.SeqAutoRun; a machine without one never blocks.
            SequenceRunState? seqAutoRunState = _Aurora.SequenceEntry["SeqAutoRun"]?.RunState;
            if (seqAutoRunState == SequenceRunState.Busy) return;

            // Left and Right move X, and Up and Down move Y, by StepValue. Home jumps to the
            // absolute origin, and any other string does nothing.
            string strJogMode = (string)commandParameter;
            switch(strJogMode)
            {
                case "Left":
                    MoveJogXYPos(eAxisType.AXIS_X, eJogDirection.MINUS);
                    break;
                
                case "Right":
                    MoveJogXYPos(eAxisType.AXIS_X, eJogDirection.PLUS);
                    break;
                
                case "Up":
                    MoveJogXYPos(eAxisType.AXIS_Y, eJogDirection.PLUS);
                    break;
                
                case "Down":
                    MoveJogXYPos(eAxisType.AXIS_Y, eJogDirection.MINUS);
                    break;

                case "Home":
                    MoveJogHome();
                    break;
            }
        }

        private void MoveJogXYPos(eAxisType axisType, eJogDirection direction)
        {
            double offsetXPos = 0.0;
            double offsetYPos = 0.0;

            switch(axisType)
            {
                case eAxisType.AXIS_X:
                    if(direction == eJogDirection.MINUS)
                    {
                        offsetXPos = StepValue * -1;
                        offsetYPos = 0;
                    }
                    else if(direction == eJogDirection.PLUS)
                    {
                        offsetXPos = StepValue;
                        offsetYPos = 0;
                    }
                    break;

                case eAxisType.AXIS_Y:
                    if (direction == eJogDirection.MINUS)
                    {
                        offsetXPos = 0;
                        offsetYPos = StepValue * -1;
                    }
                    else if (direction == eJogDirection.PLUS)
                    {
                        offsetXPos = 0;
                        offsetYPos = StepValue;
                    }
                    break;
            }

            // The target is the cached monitor position plus the step. Example: ScannerXPos 29,
            // StepValue 2 and a limit of 30 give 31, which is logged and not moved.
            if(CheckOverLimitPos(ScannerXPos + offsetXPos, ScannerYPos + offsetYPos) == true)
            {
                Log.E($"움직이려는 범위가 스캐너 범위를 초과하였습니다.", nameof(MoveJogXYPos));
                return;
            }

            // Speed is scaled only for this jump and then set back; for example, a JumpSpeed of
            // 1000 at High gives 1500 for the jog.
            double dJumpSpeed = _ScannerConfig.JumpSpeed * _VelocityRate;
            _Scanner.SetJumpSpeedCtrl(dJumpSpeed);            
            // A relative jump with the laser off, so the step is applied from wherever the scanner
            // actually is.
            _Scanner.JumpRel(offsetXPos, offsetYPos, eFunctionType.LASER_OFF);
            _Scanner.SetJumpSpeedCtrl(_ScannerConfig.JumpSpeed);
        }

        private void MoveJogHome()
        {
            double dJumpSpeed = _ScannerConfig.JumpSpeed * _VelocityRate;
            _Scanner.SetJumpSpeedCtrl(dJumpSpeed);
            // Home is not limit-checked; (0,0) is the centre of the limit range.
            _Scanner.JumpAbs(0, 0, eFunctionType.LASER_OFF);
            _Scanner.SetJumpSpeedCtrl(_ScannerConfig.JumpSpeed);
        }

        private void PerformCmdCommandPosMove(object commandParameter)
        {
            // Same auto-run guard as in PerformCmdJogMove.
            SequenceRunState? seqAutoRunState = _Aurora.SequenceEntry["SeqAutoRun"]?.RunState;
            if (seqAutoRunState == SequenceRunState.Busy) return;

            // X changes only X and Y changes only Y; the other axis is handled in
            // MoveCommandXYPos.
            string strCommandPosMove = (string)commandParameter;
            switch(strCommandPosMove)
            {
                case "X":
                    MoveCommandXYPos(eAxisType.AXIS_X);
                    break;

                case "Y":
                    MoveCommandXYPos(eAxisType.AXIS_Y);
                    break;
            }

        }

        private void MoveCommandXYPos(eAxisType axisType)
        {
            double offsetXPos = 0.0;
            double offsetYPos = 0.0;

            switch(axisType)
            {
                case eAxisType.AXIS_X:
                    // In ABS mode the other axis takes the scanner's current commanded position,
                    // so only this axis changes; in REL mode its offset is 0.
                    offsetXPos = CommandPosX;
                    if (_MotionMode == eMotionMode.ABS)
                    {
                        offsetYPos = _Scanner.GetCommandPosY();
                    }
                    else { offsetYPos = 0.0; }
                    break;

                case eAxisType.AXIS_Y:
                    if(_MotionMode == eMotionMode.ABS)
                    {
						offsetXPos = _Scanner.GetCommandPosX();
                    }
                    else { offsetXPos = 0.0; }
                    offsetYPos = CommandPosY;
                    break;
            }

            // ABS targets are checked as given, while REL targets are checked as offsets from the
            // cached monitor position. Example: in REL mode, CommandPosX 5 with ScannerXPos 28 and
            // a limit of 30 gives 33, which fails.
            if (_MotionMode == eMotionMode.ABS)
            {
                if (CheckOverLimitPos(offsetXPos, offsetYPos) == true)
                {
                    Log.E($"움직이려는 범위가 스캐너 범위를 초과하였습니다.", nameof(MoveCommandXYPos));
                    return;
                }
            }
            else
            {
                if (CheckOverLimitPos(ScannerXPos + offsetXPos, ScannerYPos + offsetYPos) == true)
                {
                    Log.E($"움직이려는 범위가 스캐너 범위를 초과하였습니다.", nameof(MoveCommandXYPos));
                    return;
                }
            }

            double dJumpSpeed = _ScannerConfig.JumpSpeed * _VelocityRate;
            _Scanner.SetJumpSpeedCtrl(dJumpSpeed);

            if (_MotionMode == eMotionMode.ABS)
            { 
                _Scanner.JumpAbs(offsetXPos, offsetYPos, eFunctionType.LASER_OFF); 
            }
            else 
            { 
                _Scanner.JumpRel(offsetXPos, offsetYPos, eFunctionType.LASER_OFF);
            }

            _Scanner.SetJumpSpeedCtrl(_ScannerConfig.JumpSpeed);
        }

        private bool CheckOverLimitPos(double calcPosX, double calcPosY)
        {
            // Bounds are inclusive, so a target equal to a limit passes; any axis outside its
            // range returns true.
            if(calcPosX < CommandPosLimitMinX || calcPosX > CommandPosLimitMaxX)
            {
                return true;                    
            }

            if (calcPosY < CommandPosLimitMinY || calcPosY > CommandPosLimitMaxY)
            {
                return true;
            }

            return false;
        }
    }
}
