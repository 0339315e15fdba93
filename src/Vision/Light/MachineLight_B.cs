/*
 * Light driver for a serial-connected machine light. Activation and deactivation go to
 * LightBase_Serial, while level, on and off requests only log their method name and report SUCCESS
 * without sending anything.
 */
using Aurora.Api;
using VisionLight;

namespace WeldingCommon.Vision.Light
{
    public class MachineLight_B : LightBase_Serial
    {
        private Logger _logger = new Logger(typeof(MachineLight_B).Name);

        public MachineLight_B(string deviceId) : base(deviceId)
        {
            
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            return base.DoActivate(config);
        }

        protected override int DoDeactivate()
        {
            return base.DoDeactivate();
        }

        /// <summary>
        /// Neither level nor channel is checked, so any value, negative included, returns SUCCESS.
        /// </summary>
        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            _logger.FuncI("", "SetLevelImpl");
            return eLightResult.SUCCESS;
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            _logger.FuncI("", "SetOffImpl");
            return eLightResult.SUCCESS;
        }

        protected override eLightResult SetOnImpl(int channel)
        {
            _logger.FuncI("", "SetOnImpl");
            return eLightResult.SUCCESS;
        }
    }
}
