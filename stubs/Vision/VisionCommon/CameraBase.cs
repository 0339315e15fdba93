// Stand-in for the vision framework's camera base and camera helpers (VisionCommon.CameraBase, CamRecipe,
// VisionEventId, eCameraErrorCode, TactTimeChecker, MathUtil, WindowUtil, FlipAndRotation): keeps the state the
// machine's camera classes share (config, live and hook flags, crop, parent image) on the host's Device base.
using System;
using System.Diagnostics;
using System.Drawing;
using Aurora.Api;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;

namespace VisionCommon
{
    public enum eCameraErrorCode { Success = 0, Exception = -1000000 }

    public enum eImageRotation { None = 0, Rotate90 = 90, Rotate180 = 180, Rotate270 = 270 }

    public class FlipAndRotation
    {
        public bool FlipX { get; set; }
        public bool FlipY { get; set; }
        public eImageRotation ImageRotation { get; set; } = eImageRotation.None;
    }

    public static class VisionEventId
    {
        public const string CAMERA_UPDATE_GRAB_IMAGE_BUFFER = "CAMERA_UPDATE_GRAB_IMAGE_BUFFER";
        public const string SAVE_CHILD_IMAGE_SETTING = "SAVE_CHILD_IMAGE_SETTING";
    }

    public static class CamRecipe
    {
        /// <summary>The camera id a device id names; a device id that is no camera id gives Cam0.</summary>
        public static eCamId GetCamIdFromDevId(string deviceId)
            => Enum.TryParse(deviceId, out eCamId id) ? id : eCamId.Cam0;
    }

    public class TactTimeChecker
    {
        private readonly Logger _log;
        private readonly Stopwatch _watch = new Stopwatch();

        public TactTimeChecker(string name) { _log = new Logger(name); }

        public void Start() => _watch.Restart();

        public long Stop(string what = "")
        {
            _watch.Stop();
            _log.D($"T/T {what} {_watch.ElapsedMilliseconds} ms");
            return _watch.ElapsedMilliseconds;
        }
    }

    public static class MathUtil
    {
        public static double ConvertUnitMilliToMicro(int milli) => milli * 1000.0;
    }

    public static class WindowUtil
    {
        private static System.Windows.Window MainWindow => System.Windows.Application.Current?.MainWindow;

        public static double GetLeftWithRatioOnMainWindow(double ratio)
            => MainWindow == null ? 0 : MainWindow.Left + MainWindow.ActualWidth * ratio;

        public static double GetTopWithRatioOnMainWindow(double ratio)
            => MainWindow == null ? 0 : MainWindow.Top + MainWindow.ActualHeight * ratio;
    }

    public abstract class CameraBase : Device
    {
        protected Logger LOG;
        protected TactTimeChecker TactTimeChecker;
        protected readonly object LockThis = new object();
        protected readonly object _LiveLock = new object();

        protected double OldRatioX = 1.0;
        protected double OldRatioY = 1.0;
        protected eImageRotation OldRotationType = eImageRotation.None;

        protected object[] _ProcImages;
        protected MIL_ID _ParentImage = MIL.M_NULL;
        protected bool _IsFlyingRunning;

        private volatile bool _IsLiveOn;
        private volatile bool _IsHookCompleted;

        protected CameraBase(string deviceId) : base(deviceId)
        {
            LOG = new Logger(deviceId);
        }

        public CamConfig CamConfig { get; protected set; }

        public bool IsLiveOn() => _IsLiveOn;
        protected void LiveOn() => _IsLiveOn = true;
        protected void LiveOff() => _IsLiveOn = false;

        protected void SetHookCompleted(bool isCompleted) => _IsHookCompleted = isCompleted;
        protected bool IsHookCompleted() => _IsHookCompleted;
        /// <summary>An externally triggered frame completes the same hook.</summary>
        protected bool IsHookCompletedByExtTrig() => _IsHookCompleted;

        /// <summary>The centred part of the image that ImageSizeRatioX/Y keep.</summary>
        protected Rectangle GetCropRoi()
        {
            int width = (int)(CamConfig.ImageSize.Width * CamConfig.ImageSizeRatioX);
            int height = (int)(CamConfig.ImageSize.Height * CamConfig.ImageSizeRatioY);
            return new Rectangle((CamConfig.ImageSize.Width - width) / 2, (CamConfig.ImageSize.Height - height) / 2, width, height);
        }

        public object GetParentImage() => _ParentImage;

        public virtual object CloneImageBuffer() => null;
        public virtual bool IsConnected() => IsActivated;
        public virtual int GetMinExposure() => 0;
        public virtual int GetMaxExposure() => 0;
        public virtual int GetInitialExposure() => 0;
        public virtual int GetExposure() => 0;
        public virtual int SetExposure(int exposureTime_ms) => (int)eCameraErrorCode.Success;
        public virtual int ResetFlipAndRotation(FlipAndRotation flipAndRotation) => 0;
        public virtual ICameraDisplay GetDisplay() => null;
        public virtual void SetDisplay(ICameraDisplay cameraDisplay) { }
        public virtual ImageSize GetImageSize() => CamConfig?.ImageSize;
        public virtual int GetGrabImageFromBuffer(ICameraDisplay cameraDisplay, ref object image) => (int)eCameraErrorCode.Exception;
        public virtual int GrabSync(ICameraDisplay cameraDisplay, ref object image) => (int)eCameraErrorCode.Exception;
        public virtual int VerifyChildImage(ICameraDisplay cameraDisplay, ref object image) => (int)eCameraErrorCode.Exception;
        public virtual void StartLive(ICameraDisplay cameraDisplay) { }
        public virtual void StopLive() { }
        public virtual object GetImageFromDisplay(ICameraDisplay cameraDisplay) => null;
        public virtual int StartFlying(FovInfo fovInfo, object param = null) => (int)eCameraErrorCode.Exception;
        public virtual int StopFlying(object param = null) => (int)eCameraErrorCode.Exception;
    }
}
