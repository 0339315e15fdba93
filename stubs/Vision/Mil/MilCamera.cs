// Stand-in for the vision framework's MIL camera layer (MilCamera.CameraFactory, IMilCameraDisplay,
// MilImgFlipAndRotationTool) and its display (MilUI.CameraDisplay): the factory registers with the host the cameras
// the vision setting names, each created from the class name the setting gives; the tool flips and rotates a
// buffer as the camera config says; the display keeps the image it is given.
using System;
using Aurora.Api;
using Aurora.Api.Manager;
using Matrox.MatroxImagingLibrary;
using VisionCommon;

namespace MilCamera
{
    public interface IMilCameraDisplay : ICameraDisplay
    {
        bool IsSetImage();
        MIL_ID GetImage();
        void SetImage(MIL_ID image);
    }

    public static class CameraFactory
    {
        /// <summary>Registers each camera of the vision setting with a camera config.</summary>
        public static void Register(IDeviceRegistry registry)
        {
            foreach (VisionDeviceDef def in VisionSettingManager.VisionSetting.Cameras)
            {
                registry.Register(def.DeviceId, () => Create(def), new CamConfig());
            }
        }

        public static CameraBase Create(VisionDeviceDef def)
        {
            Type type = TypeFinder.Find(def.ClassName, typeof(CameraBase))
                ?? throw new InvalidOperationException($"Camera class {def.ClassName} not found");
            return (CameraBase)Activator.CreateInstance(type, def.DeviceId);
        }
    }

    public class MilImgFlipAndRotationTool
    {
        private readonly eCamId _camId;
        private FlipAndRotation _flipAndRotation;

        public MilImgFlipAndRotationTool(eCamId camId, CamConfig camConfig)
        {
            _camId = camId;
            _flipAndRotation = camConfig.FlipAndRotation;
        }

        public void ResetFlipAndRotation(FlipAndRotation flipAndRotation) => _flipAndRotation = flipAndRotation;

        /// <summary>Writes src into dst flipped (X, Y) and rotated by 180 as configured; dst may be src.</summary>
        public void FlipAndRotation(MIL_ID src, ref MIL_ID dst)
        {
            int width = (int)MIL.MbufInquire(src, MIL.M_SIZE_X, IntPtr.Zero);
            int height = (int)MIL.MbufInquire(src, MIL.M_SIZE_Y, IntPtr.Zero);
            byte[] pixels = new byte[width * height];
            MIL.MbufGet(src, pixels);
            bool flipX = _flipAndRotation.FlipX ^ _flipAndRotation.ImageRotation == eImageRotation.Rotate180;
            bool flipY = _flipAndRotation.FlipY ^ _flipAndRotation.ImageRotation == eImageRotation.Rotate180;
            byte[] result = new byte[pixels.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y * width + x] = pixels[(flipY ? height - 1 - y : y) * width + (flipX ? width - 1 - x : x)];
            MIL.MbufPut(dst, result);
        }
    }
}

namespace MilUI
{
    /// <summary>A camera display that keeps the image it was given.</summary>
    public class CameraDisplay : MilCamera.IMilCameraDisplay
    {
        private MIL_ID _image = MIL.M_NULL;

        public bool IsSetImage() => _image != MIL.M_NULL;
        public MIL_ID GetImage() => _image;
        public void SetImage(MIL_ID image) => _image = image;
    }
}
