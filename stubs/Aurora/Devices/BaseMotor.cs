// Stand-in for the host framework's motor axis (Aurora.Api.Devices.BaseMotor) as a motion board drives it: a simulated
// axis that keeps its servo state, home flag, target and position. Absolute and relative moves and homing complete at
// once; a jog runs at its velocity until Stop, its position following the time it ran. A move needs the servo on and
// no alarm; an alarm (SetAlarm, the drive's side) stays until ClearAlarm.
using System;
using System.Diagnostics;

namespace Aurora.Api.Devices
{
    public partial class BaseMotor : Device
    {
        private readonly object _lock = new object();
        private readonly Stopwatch _jogWatch = new Stopwatch();
        private bool _servoOn;
        private bool _homed;
        private double _position;
        private double _target;
        private double _jogVelocity;
        private int _alarm;

        public BaseMotor(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        private bool CanMove => _servoOn && _alarm == 0;

        private void EndJog()
        {
            if (!_jogWatch.IsRunning) return;
            _position += _jogVelocity * _jogWatch.Elapsed.TotalSeconds;
            _target = _position;
            _jogWatch.Reset();
            _jogVelocity = 0;
        }

        public int ServoOn(bool on)
        {
            lock (_lock)
            {
                if (!on) { EndJog(); _homed = false; }
                _servoOn = on;
                return 0;
            }
        }

        public bool IsServoOn() { lock (_lock) return _servoOn; }

        public int Home()
        {
            lock (_lock)
            {
                if (!CanMove) return -1;
                EndJog();
                _position = _target = 0;
                _homed = true;
                return 0;
            }
        }

        public bool IsHomeCompleted() { lock (_lock) return _homed; }

        public int MoveAbs(double position)
        {
            lock (_lock)
            {
                if (!CanMove) return -1;
                EndJog();
                _position = _target = position;
                return 0;
            }
        }

        public int MoveRel(double distance) => MoveAbs(GetCurrentPosition() + distance);

        /// <summary>Runs in direction (+1/-1) at velocity (units per second) until Stop.</summary>
        public int Jog(int direction, double velocity)
        {
            lock (_lock)
            {
                if (!CanMove) return -1;
                EndJog();
                _jogVelocity = Math.Sign(direction) * Math.Abs(velocity);
                _jogWatch.Start();
                return 0;
            }
        }

        public int Stop() { lock (_lock) { EndJog(); return 0; } }

        public bool IsMoving() { lock (_lock) return _jogWatch.IsRunning; }

        public double GetVelocity() { lock (_lock) return _jogVelocity; }

        public double GetCurrentPosition()
        {
            lock (_lock)
                return _jogWatch.IsRunning ? _position + _jogVelocity * _jogWatch.Elapsed.TotalSeconds : _position;
        }

        public double GetTargetPosition() { lock (_lock) return _jogWatch.IsRunning ? GetCurrentPosition() : _target; }

        /// <summary>The drive's side of the simulation: raises an alarm code, which stops the axis.</summary>
        public void SetAlarm(int code) { lock (_lock) { EndJog(); _alarm = code; } }

        public bool IsAlarm() { lock (_lock) return _alarm != 0; }

        public object GetLastAlarm() { lock (_lock) return _alarm; }

        public int ClearAlarm() { lock (_lock) { _alarm = 0; return 0; } }
    }
}
