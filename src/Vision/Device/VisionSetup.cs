using Aurora.Api.Devices;
using VisionCommon;

namespace WeldingCommon.Vision.Device
{
    /// <summary>
    /// Current 레시피의 Vision관련 파일을 설비에 맞는 방식으로 Save and Load
    /// </summary>
    public class VisionSetup : IVisionSetup
    {
        /// <summary>
        /// The value passed in is discarded; nothing is saved.
        /// </summary>
        public void SaveBestPos(double pos)
        {
        }
    }
}
