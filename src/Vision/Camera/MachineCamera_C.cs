/*
 * Camera for a given device id whose log tag includes that id. For example, id Cam1 gives
 * "MachineCamera_C[Cam1]". Activation, deactivation and GetInitialExposure each return 0 and touch
 * no device.
 */
using Aurora.Api;
using Aurora.Api.DataType;
using Aurora.Api.Devices;
using VisionCommon;

namespace WeldingCommon.Vision.Camera
{
    public class MachineCamera_C : CameraBase
    {
        public MachineCamera_C(string deviceId) : base(deviceId)
        {
            string tag = string.Format("MachineCamera_C[{0}]", deviceId);
            LOG = new Logger(tag);
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            return 0;
        }

        protected override int DoDeactivate()
        {
            return 0;
        }

        /// <summary>
        /// 설비에서 사용하는 Exposure값의 초기값 설정을 위한 메서드
        /// 초기노출값 코드는 장비개발에서 관리
        /// </summary>
        public override int GetInitialExposure()
        {
            return 0;
        }
    }
}
