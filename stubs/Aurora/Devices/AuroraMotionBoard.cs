// Stand-in for the AJIN motion board plug-in (AuroraMotionBoard): each axis keeps the position it was last moved to;
// a move completes at once, so no axis stays in motion. AJINMotor carries the motion parameters of one axis.
using System;
using System.Collections.Generic;
using Aurora.Api;

namespace AuroraMotionBoard.Ajin
{
    public class AJINMotorConfig : IDeviceConfig
    {
        public double Speed { get; set; } = 10;
        public double Acceleration { get; set; } = 100;
        public double Deceleration { get; set; } = 100;
    }

    public class AJINDevice : Device
    {
        private readonly Dictionary<int, double> _positions = new Dictionary<int, double>();

        public AJINDevice(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public double Tolerance { get; set; } = 0.01;

        public int MoveABS(int axis, double position, double speed, double acceleration, double deceleration)
        {
            if (speed <= 0) return -1;
            _positions[axis] = position;
            return 0;
        }

        public double GetCurrentPosition(int axis) => _positions.TryGetValue(axis, out double p) ? p : 0;

        public bool CheckInside(double target, double current) => Math.Abs(target - current) <= Tolerance;

        public bool ReadInMotion(int axis) => false;
    }

    public class AJINMotor : Aurora.Api.Devices.BaseMotor
    {
        public AJINMotor(string deviceId, bool isSimul) : base(deviceId, isSimul) { }

        public AJINMotorConfig _Config => DeviceConfig as AJINMotorConfig ?? (AJINMotorConfig)(DeviceConfig = new AJINMotorConfig());
    }
}
