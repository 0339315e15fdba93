/*
 * Drives one camera through the Matrox Imaging Library (MIL). Activation allocates the MIL system,
 * the digitizer and the image buffers, applies the exposure, and starts a continuous MdigProcess
 * acquisition whose hook copies each new frame into _OriginalImage and raises a completion flag.
 * Grab calls fire a software trigger or wait for an external one, poll that flag until
 * GrabTimeout_Ms, then flip or rotate the frame, crop it, and return the cropped buffer; live mode
 * repeats software grabs on a background task using separate live buffers. Flying mode swaps the
 * normal MdigProcess for one that fills _ProcImages directly, and StopFlying swaps back. LockThis
 * serializes trigger setup and process start/stop, and _SwTrigLock serializes software-triggered
 * grabs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Aurora.Api;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using MilCamera;
using MilCommon;
using OpenCvSharp;
using VisionCommon;
using VisionCommonUI;
using VisionCommonUI.Resources;
using static VisionCommon.TactTimeChecker;

namespace WeldingCommon.Vision.Camera
{
    //-----------------------------------------------------------------------
    public class MachineCamera_A : CameraBase
    {
        /// <summary>
        /// Created in DoActivate from the camera id and config; FlipAndRotateImage and StopFlying
        /// use it to turn raw frames into the configured orientation.
        /// </summary>
        private MilImgFlipAndRotationTool _MilImgFlipAndRotationTool = null;
        /// <summary>
        /// Set by SetDisplay through an `as` cast, so a display of any other type leaves this null
        /// and SetDisplayImage then skips the display update.
        /// </summary>
        private IMilCameraDisplay _MilCameraDisplay = null;

        private MIL_ID _Digitizer = MIL.M_NULL;
        /// <summary>
        /// Frames flow from _OriginalImage into _FilteredImage (flip/rotation) and then into
        /// _CroppedImage (crop). The *Live* pair is a parallel chain used while live mode is on, so
        /// a live frame never overwrites the result of a still grab.
        /// </summary>
        private MIL_ID _OriginalImage = MIL.M_NULL;
        private MIL_ID _FilteredImage = MIL.M_NULL;
        private MIL_ID _FilteredLiveImage = MIL.M_NULL;
        private MIL_ID _CroppedImage = MIL.M_NULL;
        private MIL_ID _CroppedLiveImage = MIL.M_NULL;
        /// <summary>
        /// Held by GrabSync_SwTrig across the flag reset, the trigger and the wait, so two
        /// concurrent callers cannot fire triggers that complete each other's waits.
        /// </summary>
        private readonly object _SwTrigLock = new object();

        /// <summary>
        /// Ring of ProcBufSize 8-bit buffers that the normal MdigProcess fills in turn; HookHandler
        /// copies each filled one into _OriginalImage.
        /// </summary>
        private MIL_ID[] MilProcImages = null;
        /// <summary>
        /// Filled before each start and passed to MIL as user data through _UserDataHandle; the
        /// handlers never read it back.
        /// </summary>
        private HookDataStruct _HookData = new();
        private const int GRAB_HANDLER_WAITING_TIME = 250;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while MIL holds its native callback
        /// pointer; a collected delegate would crash the next hook call.
        /// </summary>
        private MIL_DIG_HOOK_FUNCTION_PTR _HookFuncPtr = null;
        /// <summary>
        /// Allocated once in StartGrabMdigProcess and reused, so M_STOP in StopGrabMdigProcess
        /// receives the same user-data pointer that M_START did.
        /// </summary>
        private GCHandle _UserDataHandle;                   // user data for process

        //----------------------------------------------------------------
        // FLYING FOR STITCHING.
        //----------------------------------------------------------------
        private HookDataStruct _FlyingHookData = new();
        /// <summary>
        /// Flying counterpart of _HookFuncPtr, kept alive for the same reason and paired with
        /// _FlyingUserDataHandle on both start and stop.
        /// </summary>
        private MIL_DIG_HOOK_FUNCTION_PTR _FlyingHookFuncPtr = null;
        private GCHandle _FlyingUserDataHandle;             // user data for flying process
        /// <summary>
        /// Exposure in whole milliseconds as read from the digitizer during Init, before the
        /// configured exposure is applied; GetInitialExposure returns it.
        /// </summary>
        int _InitialExposureTime_Ms = 0;
        //---------------------------------------------------------------
        public MachineCamera_A(string deviceId) : base(deviceId)
        {
            // Logger and tact-time checker share a title that carries the device id, e.g. device
            // "3" logs as "MachineCamera_A[3]".
            string titleName = string.Format("MachineCamera_A[{0}]", deviceId);
            LOG = new Logger(titleName);
            TactTimeChecker = new TactTimeChecker(titleName);
        }

        //---------------------------------------------------------------
        // [KEYWORD : ACTIVATE]
        //---------------------------------------------------------------
        protected override int DoActivate(IDeviceConfig config)
        {
            // A second activation returns success without touching the hardware, so the digitizer
            // is never allocated twice.
            if (IsActivated)
            {
                LOG.FuncI("Already Activated!");
                return 0;
            }

            // Every later step reads CamConfig, so config has to be a CamConfig instance.
            CamConfig = config as CamConfig;

            eCamId id = CamRecipe.GetCamIdFromDevId(DeviceId);
            _MilImgFlipAndRotationTool = new MilImgFlipAndRotationTool(id, CamConfig);

            // Init returns 0 or the code from its first failing step; on failure Dispose releases
            // whatever that step and earlier steps had already allocated.
            int isInit = Init();
            if (isInit == 0)
            {
                CheckImageBufferRotationChanged();
            }
            else
            {
                Dispose();
            }

            return isInit;
        }

        private void CheckImageBufferRotationChanged()
        {
            // The Old* values carry over from the previous successful activation, so the event
            // below is published only when a re-activation finds a different size ratio or
            // rotation.
            bool isImageSizeRatioChanged = (OldRatioX != CamConfig.ImageSizeRatioX || OldRatioY != CamConfig.ImageSizeRatioY);
            bool isImageRotationChanged = OldRotationType != CamConfig.FlipAndRotation.ImageRotation;

            if(isImageSizeRatioChanged || isImageRotationChanged)
            {
                OldRatioX = CamConfig.ImageSizeRatioX;
                OldRatioY = CamConfig.ImageSizeRatioY;
                OldRotationType = CamConfig.FlipAndRotation.ImageRotation;

                // Announces to subscribers that grab image buffers tied to this device should be
                // updated for the new ratio or rotation.
                VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(DeviceId, VisionEventId.CAMERA_UPDATE_GRAB_IMAGE_BUFFER));
            }
        }

        /// <summary>
        /// The order is required: the system must exist before the digitizer, the digitizer before
        /// its size is read, the size before the buffers are allocated from it, and MilProcImages
        /// before MdigProcess can start. Each failure shows a message box and returns -1000000,
        /// skipping every later step.
        /// </summary>
        private int Init()
        {
            // 라이선스가 먼저 초기화 되고 나서 MIL 사용해야 정상적 동작함.
            MilEnvironment.Instance.AllocSys(CamConfig.CamConnConfig.BoardType, CamConfig.CamConnConfig.BoardSlotPos);
            if (!MilEnvironment.Instance.HasValidLicense())
            {
                MessageBoxUtil.ShowMessageBoxError(StrTokens.MSG_E_NoMilLicense);
                return -1000000;
            }

            if (InitDigitizer() != 0)
            {
                MessageBoxUtil.ShowMessageBoxError(StrTokens.MSG_E_DigitizerInitError);
                return -1000000;
            }

            if (SetImageSize() != 0)
            {
                MessageBoxUtil.ShowMessageBoxError(StrTokens.MSG_E_ImageSizeSettingError);
                return -1000000;
            }

            if (AllocImages() != 0)
            {
                MessageBoxUtil.ShowMessageBoxError(StrTokens.MSG_E_ImageNotAllocated);
                return -1000000;
            }

            if (SetExposureTimeFromConfig() != 0)
            {
                MessageBoxUtil.ShowMessageBoxError(StrTokens.MSG_E_ExposureTimeSettingError);
                return -1000000;
            }

            if (StartGrabMdigProcess() != 0)
            {
                MessageBoxUtil.ShowMessageBoxError(StrTokens.MSG_E_TriggerSettingError);
                return -1000000;
            }

            return 0;
        }

        /// <summary>
        /// A non-empty DCF path must point to an existing file or the method returns -14000. An
        /// empty path takes the no-DCF route. Both helpers log and swallow their own exceptions, so
        /// success is judged only by whether _Digitizer ended up non-null.
        /// </summary>
        private int InitDigitizer()
        {
            try
            {
                if (CamConfig.CamConnConfig.ConnFilePath != string.Empty)
                {
                    if (File.Exists(CamConfig.CamConnConfig.ConnFilePath))
                    {
                        LOG.FuncV("Set a digitizer with a dcf file. [" + CamConfig.CamConnConfig.ConnFilePath + "]");
                        InitDigitizerWithDcf();
                    }
                    else
                    {
                        LOG.FuncE("Dcf file is exists not.");
                        return -14000;
                    }
                }
                else
                {
                    LOG.FuncV("Set a digitizer without a dcf file.");
                    InitDigitizerWithoutDcf();
                }

                if (_Digitizer != MIL.M_NULL)
                {
                    // These controls are applied only when a digitizer was actually allocated, and
                    // before any acquisition starts.
                    MIL.MdigControl(_Digitizer, 6643, MIL.M_DEFAULT);
                    MIL.MdigControl(_Digitizer, 4016, (MIL_INT)2);
                    MIL.MdigControl(_Digitizer, 5104, MIL.M_DISABLE);
                    return 0;
                }
            }
            catch(Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
            return -1000000;
        }

        private void InitDigitizerWithDcf()
        {
            try
            {
                // The board port position is an enum, cast to int and then to MIL_INT for the
                // device number.
                MIL.MdigAlloc(MilEnvironment.Instance.GetSystem(CamConfig.CamConnConfig.BoardType, CamConfig.CamConnConfig.BoardSlotPos), (MIL_INT)(int)CamConfig.CamConnConfig.BoardPortPos,
                                CamConfig.CamConnConfig.ConnFilePath, MIL.M_DEFAULT, ref _Digitizer);
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        private void InitDigitizerWithoutDcf()
        {
            try
            {
                 // Only GEV boards are allocated without a DCF, addressed by the camera's IP. For
                 // any other board type _Digitizer stays M_NULL, and InitDigitizer returns
                 // -1000000.
                 if (CamConfig.CamConnConfig.BoardType == eBoardType.GEV)
                {
                    MIL.MdigAlloc(MilEnvironment.Instance.GetSystem(CamConfig.CamConnConfig.BoardType, CamConfig.CamConnConfig.BoardSlotPos),
                                    MIL.M_GC_CAMERA_ID(CamConfig.CamConnConfig.IpAddress), "M_DEFAULT", 1, ref _Digitizer);
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
         } 

        /// <summary>
        /// Overwrites CamConfig.ImageSize with what the digitizer reports, e.g. 1280×1024, 1 band,
        /// 8 bits. Every later allocation (proc, flying and child buffers) reads these values, so
        /// this must run before AllocImages.
        /// </summary>
        private int SetImageSize()
        {
            MIL_INT width = 0;
            MIL_INT height = 0;
            MIL_INT channel = 0;
            MIL_INT bitDepth = 0;

            try
            {
                MIL.MdigInquire(_Digitizer, MIL.M_SIZE_X, ref width);
                MIL.MdigInquire(_Digitizer, MIL.M_SIZE_Y, ref height);
                MIL.MdigInquire(_Digitizer, MIL.M_SIZE_BAND, ref channel);
                MIL.MdigInquire(_Digitizer, MIL.M_SIZE_BIT, ref bitDepth);

                CamConfig.ImageSize.Width = (int)width;
                CamConfig.ImageSize.Height = (int)height;
                CamConfig.ImageSize.Channel = (int)channel;
                CamConfig.ImageSize.BitDepth = (int)bitDepth;
            }
            catch (Exception ex)
            {
                LOG.E(ex.Message);
                return -1000000;
            }

            return 0;
        }

        /// <summary>
        /// Every allocator runs even after an earlier one fails, because all return codes are
        /// collected first. Any non-zero code then makes the step fail, and cleanup of the buffers
        /// that did allocate is left to Dispose.
        /// </summary>
        protected int AllocImages()
        {
            try
            {
                List<int> ret = new List<int>();
                ret.Add(AllocOriginalImage(ref _OriginalImage));
                ret.Add(AllocFilteredImage(ref _FilteredImage));
                ret.Add(AllocFilteredImage(ref _FilteredLiveImage));
                ret.Add(AllocCroppedImage(ref _CroppedImage));
                ret.Add(AllocCroppedImage(ref _CroppedLiveImage));

                ret.AddRange(AllocProcImages());

                foreach (var r in ret)
                {
                    if (r != 0) return -1000000;
                }
            }
            catch (Exception ex)
            {
                LOG.E(ex.Message);
                return -1000000;
            }
            return 0;
        }

        private int AllocOriginalImage(ref MIL_ID image)
        {
            // These three wrappers size each buffer from CamConfig through the shared
            // MilEnvironment instance.
            return MilEnvironment.Instance.AllocOriginalImage(CamConfig, ref image);
        }

        private int AllocFilteredImage(ref MIL_ID image)
        {
            return MilEnvironment.Instance.AllocFilteredImage(CamConfig, ref image);
        }

        private int AllocCroppedImage(ref MIL_ID image)
        {
            return MilEnvironment.Instance.AllocCroppedImage(CamConfig, ref image);
        }

        /// <summary>
        /// Only a thrown exception makes this return -1000000; the status codes that
        /// SetInitialExposure and SetExposure return for a disconnected camera are not checked
        /// here.
        /// </summary>
        private int SetExposureTimeFromConfig()
        {
            try
            {
                // Read before SetExposure so that _InitialExposureTime_Ms holds the camera's own
                // value, not the configured one.
                SetInitialExposure();
                SetExposure((int)CamConfig.ExposureTime_Ms);
            }
            catch (Exception ex)
            {
                LOG.E(ex.Message);
                return -1000000;
            }

            return 0;
        }

        // 이미지가 들어있는 버퍼를 클론해서 반환하는 함수
        public override object CloneImageBuffer()
        {
            // Clones the still-grab cropped buffer, never the live one, so the caller gets its own
            // copy that later grabs cannot overwrite.
            return MilEnvironment.CloneImage(_CroppedImage);
        }

        /// <summary>
        /// Used by Init and by StopFlying to (re)start normal acquisition: it selects the software
        /// trigger, fills the hook data, and starts MdigProcess over the MilProcImages ring with
        /// HookHandler as the callback.
        /// </summary>
        private int StartGrabMdigProcess()
        {
            try
            {
                lock (LockThis)
                {
                    // MdigProcess 함수 를 사용 용도이유 
                    // https://faq.matrox.com/?l=en&c=SUPRT&p=FAQSP&d=FP&a=5&i=13846&b=general%20knowledge
                    // 반응으로 인한 MBufChild 를 사용자가 영구적으로 사용 하는 함수
                    SetSwTrigger();
                    _HookData.HookDigitizer = _Digitizer;
                    _HookData.HookImage = _OriginalImage;
                    _HookData.HookCnt = 0;

                    // The handle and delegate are created only once, so a restart after flying
                    // reuses the same pointers and the matching M_STOP can still pass them.
                    if (!_UserDataHandle.IsAllocated)
                    {
                        _UserDataHandle = GCHandle.Alloc(_HookData);
                    }

                    if (_HookFuncPtr == null)
                    {
                        _HookFuncPtr = new MIL_DIG_HOOK_FUNCTION_PTR(HookHandler);
                    }

                    // Requires MilProcImages to be allocated; AllocImages runs before this in
                    // Init.
                    MIL.MdigProcess(_Digitizer, MilProcImages, MilProcImages.Length, MIL.M_START, MIL.M_DEFAULT, _HookFuncPtr, GCHandle.ToIntPtr(_UserDataHandle));
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        //coaxial 센서를 sw trigger로 설정후 trigger 모드를 켜준다.
        private int SetSwTrigger()
        {
            try
            {
                lock (LockThis)
                {
                    // On both board types the trigger source is set to 65536. GEN_TL writes 131173
                    // between disabling and re-enabling 131073; GEV enables 4200 and then writes
                    // the source. Any other board type only logs the problem and still returns 0.
                    if (CamConfig.CamConnConfig.BoardType == eBoardType.GEN_TL)         // SapphireM
                    {
                        MIL.MdigControl(_Digitizer, 131073, MIL.M_DISABLE);
                        MIL.MdigControl(_Digitizer, 131173, (MIL_INT)65536);
                        MIL.MdigControl(_Digitizer, 131073, MIL.M_ENABLE);
                    }
                    else if(CamConfig.CamConnConfig.BoardType == eBoardType.GEV)        // SapphireM 1.3MP
                    {
                        MIL.MdigControl(_Digitizer, 4200, MIL.M_ENABLE);
                        MIL.MdigControl(_Digitizer, 4053, (MIL_INT)65536); // Select software trigger
                    }
                    else
                    {
                        LOG.E("Check Cam BoardType.");
                    }
                }
            }
            catch(Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        /// <summary>
        /// Called only from StartFlying when the config does not force a software trigger. It has
        /// no board-type branch, so it writes the same controls for every board, using 1282 where
        /// SetSwTrigger uses 65536, inside the same disable/enable bracket.
        /// </summary>
        private int SetHwTrigger()
        {
            try
            {
                lock (LockThis)
                {
                    MIL.MdigControl(_Digitizer, 131073, MIL.M_DISABLE);
                    MIL.MdigControl(_Digitizer, 6643, MIL.M_DEFAULT);
                    MIL.MdigControl(_Digitizer, 131073, (MIL_INT)12);
                    MIL.MdigControl(_Digitizer, 131173, (MIL_INT)1282);
                    MIL.MdigControl(_Digitizer, 131073, MIL.M_ENABLE);
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        /// <summary>
        /// Creates the array with ProcBufSize slots only when it is null, which FreeProcImage
        /// guarantees after a deactivation, and then fills every slot. An exception is logged and
        /// turned into -1000000.
        /// </summary>
        private int AllocProcImage(ref MIL_ID[] milProcImages) //Buffer 개수 할당
        {
            try
            {
                if (milProcImages == null)
                {
                    milProcImages = new MIL_ID[CamConfig.HwTrigConfig.ProcBufSize];
                }

                return AllocGrayProcImage(ref milProcImages);
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }

            return -1000000;
        }

        /// <summary>
        /// Each slot gets a Width×Height, 8-bit buffer with attribute 60 on the board's system,
        /// cleared to 0 so a slot that is never grabbed into reads as black.
        /// </summary>
        private int AllocGrayProcImage(ref MIL_ID[] milProcImages)
        {
            for (int i = 0; i < CamConfig.HwTrigConfig.ProcBufSize; i++)
            {
                MIL.MbufAlloc2d(MilEnvironment.Instance.GetSystem(CamConfig.CamConnConfig.BoardType, CamConfig.CamConnConfig.BoardSlotPos),
                                (MIL_INT)CamConfig.ImageSize.Width, (MIL_INT)CamConfig.ImageSize.Height,
                                (MIL_INT)8,
                                60,
                                ref milProcImages[i]);
                MIL.MbufClear(milProcImages[i], 0.0);
            }

            return 0;
        }

        /// <summary>
        /// Frees each slot and then nulls the caller's array through ref, so the next activation
        /// starts from a fresh array.
        /// </summary>
        private void FreeProcImage(ref MIL_ID[] milProcImages)
        {
            try
            {
                if (milProcImages == null)
                {
                    return;
                }

                for (int i = 0; i < milProcImages.Length; i++)
                {
                    MilEnvironment.FreeImage(milProcImages[i]);
                    milProcImages[i] = MIL.M_NULL;
                }

                milProcImages = null;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }
        protected override int DoDeactivate()
        {
            if (!IsActivated)
            {
                LOG.I("Already Deactivated!");
                return 0;
            }

            // Goes through the same teardown that DoActivate uses when Init fails.
            return Dispose();
        }

        /// <summary>
        /// Teardown order: stop live and halt, stop the normal and flying processes, clear the
        /// flying flag, free all buffers, and free the digitizer last, because the processes and
        /// buffers are tied to it. Errors are logged and return -1000000.
        /// </summary>
        private int Dispose()
        {
            try
            {
                StopBufLive();
                StopGrabMdigProcess();
                StopFlyingMdigProcess();
                SetFlyingStart(false);

                FreeImages();
                if (_Digitizer != MIL.M_NULL)
                {
                    MIL.MdigFree(_Digitizer);
                    _Digitizer = MIL.M_NULL;
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        private void StopBufLive()
        {
            // Skipped when not activated; LiveOff clears the live flag so the background loop
            // exits, and MdigHalt stops any grab still in progress.
            if (!IsActivated) { return; }

            try
            {
                lock (LockThis)
                {
                    LiveOff();
                    MIL.MdigHalt(_Digitizer);
                }
            }
            catch (Exception ex)
            {
                LOG.E(ex.Message);
            }
        }


        private void StopGrabMdigProcess()
        {
            try
            {
                lock (LockThis)
                {
                    // Runs only when the ring exists and is non-empty. The stop passes the same
                    // delegate and user-data pointer that StartGrabMdigProcess used for M_START.
                    if (MilProcImages?.Length > 0)
                    {
                        //https://faq.matrox.com/?l=en&c=SUPRT&p=FAQSP&d=FP&a=5&s=5&b=software%20trigger
                        MIL.MdigControl(_Digitizer, 5364, (MIL_INT)5);
                        MIL.MdigProcess(_Digitizer, MilProcImages, MilProcImages.Length, MIL.M_STOP, MIL.M_DEFAULT, _HookFuncPtr,
                                GCHandle.ToIntPtr(_UserDataHandle));
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        private void FreeImages()
        {
            try
            {
                MilEnvironment.FreeImage(_OriginalImage);
                MilEnvironment.FreeImage(_FilteredImage);
                MilEnvironment.FreeImage(_FilteredLiveImage);
                MilEnvironment.FreeImage(_CroppedImage);
                MilEnvironment.FreeImage(_CroppedLiveImage);
                FreeProcImage(ref MilProcImages);

                MilEnvironment.FreeImage(_ParentImage);
                // The child-buffer count depends on the mode: with ChildImage enabled and 6
                // row/col entries it frees 6 buffers, otherwise it frees ProcBufSize.
                int procImagesCnt = CamConfig.ChildImage.Enabled ? CamConfig.ChildImage.ChildBufRowCols.Count : CamConfig.HwTrigConfig.ProcBufSize;
                MilEnvironment.FreeProcImages(procImagesCnt, _ProcImages);
            }
            catch (Exception ex)
            {
                LOG.E(ex.Message);
            }
        }

        public override bool IsConnected()
        {
            MIL_INT isConnected = 0;
            // Connected only when the inquiry returns exactly 1; any other value, including the
            // initial 0, counts as disconnected.
            MIL.MdigInquire(_Digitizer, 5315, ref isConnected);
            return isConnected == 1;
        }

        /// <summary>
        /// Returns the eCameraErrorCode.Exception value instead of a time when not activated. The
        /// digitizer value is divided by 1000 and truncated, e.g. 12500.0 becomes 12 ms.
        /// </summary>
        public override int GetMinExposure()
        {
            if (!IsActivated)
            {
                return (int)eCameraErrorCode.Exception;
            }
            double t = 0;
            MIL.MdigInquire(_Digitizer, 1099511634428L, ref t);
            return (int)(t / 1000.0);
        }

        public override int GetMaxExposure()
        {
            if (!IsActivated)
            {
                return (int)eCameraErrorCode.Exception;
            }
            double t = 0;
            MIL.MdigInquire(_Digitizer, 2199023262204L, ref t);
            return (int)(t / 1000.0);
        }

        public override int GetInitialExposure()
        {
            if (!IsActivated)
            {
                return (int)eCameraErrorCode.Exception;
            }
            // Returns the value cached during Init; it is not re-read from the camera.
            return _InitialExposureTime_Ms;
        }

        private int SetInitialExposure()
        {
            // Checks the connection rather than IsActivated, because Init calls this before
            // activation completes.
            if (!IsConnected())
            {
                return (int)eCameraErrorCode.Exception;
            }
            double t = 0;
            MIL.MdigInquire(_Digitizer, 6652, ref t);
            _InitialExposureTime_Ms = (int)(t / 1000.0);
            return (int)eCameraErrorCode.Success;
        }

        public override int GetExposure()
        {
            if (!IsActivated)
            {
                return (int)eCameraErrorCode.Exception;
            }
            double t = 0;
            // Reads the same feature as SetInitialExposure, but live from the camera, with the
            // same ÷1000 truncation.
            MIL.MdigInquire(_Digitizer, 6652, ref t);
            return (int)(t / 1000.0);
        }

        /// <summary>
        /// Converts milliseconds to microseconds and writes ExposureTime as a string feature, e.g.
        /// 5 ms is sent as 5000. Like SetInitialExposure it checks only the connection, so Init can
        /// call it.
        /// </summary>
        public override int SetExposure(int exposureTime_ms)
        {
            if (!IsConnected())
            {
                return (int)eCameraErrorCode.Exception;
            }

            double t = MathUtil.ConvertUnitMilliToMicro(exposureTime_ms);

            MIL.MdigControlFeature(_Digitizer, 16449536, "ExposureTime", MIL.M_DEFAULT, t.ToString());
            LOG.I($"Exposure Time Set : {exposureTime_ms} ms");
            return (int)eCameraErrorCode.Success;
        }

        public override int ResetFlipAndRotation(FlipAndRotation flipAndRotation)
        {
            // Before activation the tool is null and this does nothing, yet it still returns 0.
            _MilImgFlipAndRotationTool?.ResetFlipAndRotation(flipAndRotation);
            return 0;
        }

        public override ICameraDisplay GetDisplay()
        {
            return _MilCameraDisplay;
        }

        public override void SetDisplay(ICameraDisplay cameraDisplay)
        {
            // An `as` cast, so a display that is not an IMilCameraDisplay is stored as null.
            _MilCameraDisplay = cameraDisplay as IMilCameraDisplay;
        }

        public override ImageSize GetImageSize()
        {
            return MilEnvironment.Instance.GetImageSize(CamConfig);
        }

        // Grab Sync 인 것처럼 그랩을 받아오도록함
        // Grab -> camera does not wait for the image processing to complete before getting a new image. 
        // GrabOver(don’t use) -> allows the camera to acquire new images at trigger rate until all buffers are filled, at which time some frame grabbers also set a grab fail signal. 
        // GrabSync -> overwriting any previously processed image as new images are acquired and setting the grab fail signal.
        public override int GetGrabImageFromBuffer(ICameraDisplay cameraDisplay, ref object image)
        {
            // Fires no trigger. It clears the caller's image and _OriginalImage, then waits
            // through the external-trigger completion check for a frame to arrive.
            SetDisplay(cameraDisplay as IMilCameraDisplay);

            MilEnvironment.ClearImage(image);
            MilEnvironment.ClearImage(_OriginalImage);

            return GetGrabImage(ref image, true);
        }
        public override int GrabSync(ICameraDisplay cameraDisplay, ref object image)
        {
            SetDisplay(cameraDisplay as IMilCameraDisplay);

            MilEnvironment.ClearImage(image);
            MilEnvironment.ClearImage(_OriginalImage);

            // Same clearing as GetGrabImageFromBuffer, but the frame is requested by a software
            // trigger.
            return GrabSync_SwTrig(ref image);
        }

        private int GrabSync_SwTrig(ref object image)
        {
            try
            {
                // The flag must be reset before the trigger fires; otherwise a completion left
                // over from an earlier frame would satisfy this wait at once.
                lock (_SwTrigLock)
                {
                    //Reset Hook Completed Flag
                    SetHookCompleted(false);

                    //SW Trigger On
                    SwTriggerOn();

                    // Returns GetGrabImage's result; -1000000 comes from here only when an
                    // exception is thrown.
                    return GetGrabImage(ref image, false);
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }

            return -1000000;
        }

        /// <summary>
        /// Polls every 10 ms until GrabTimeout_Ms passes, e.g. a 1000 ms timeout allows about 100
        /// checks. On completion, flip, crop and display run in that order because each stage reads
        /// the buffer the previous one wrote. On timeout it returns -1000000 and leaves image as
        /// the caller cleared it.
        /// </summary>
        private int GetGrabImage(ref object image, bool isExtTrig)
        {
            var swatch = Stopwatch.StartNew();

            while (swatch.ElapsedMilliseconds < CamConfig.GrabTimeout_Ms)
            {
                bool isHookCompleted = isExtTrig ? IsHookCompletedByExtTrig() : IsHookCompleted();
                if (isHookCompleted)
                {
                    FlipAndRotateImage();
                    CropImage();
                    SetDisplayImage();

                    // Which buffer is returned follows the same live flag that chose the flip and
                    // crop targets above.
                    image = IsLiveOn()
                                ? _CroppedLiveImage
                                : _CroppedImage;

                    return (int)eCameraErrorCode.Success;
                }

                Thread.Sleep(10);
            }

            LOG.E($"HookHandler Time Out!! [{CamConfig.GrabTimeout_Ms} ms] ");

            return -1000000;
        }

        public override void StartLive(ICameraDisplay cameraDisplay)
        {
            // Refuses to start when the live crop buffer was never allocated, for example before
            // activation.
            if (_CroppedLiveImage == MIL.M_NULL)
            {
                MessageBoxUtil.ShowMessageBoxError(string.Format(StrTokens.MSG_E_SomethingNotAllocated, "_CroppedLiveImage"));
                return;
            }

            // The lock makes checking and setting the live flag one step, so two concurrent
            // StartLive calls start only one loop.
            lock (_LiveLock)
            {
                SetDisplay(cameraDisplay);

                if (!IsLiveOn())
                {
                    LiveOn();

                    Task.Run(() =>
                    {
                        StartLive_SwTrig();
                    });
                }
            }
        }

        public override void StopLive()
        {
            // Only clears the flag; the loop finishes its current grab and sleep before it exits.
            LiveOff();
        }

        /// <summary>
        /// Each pass is a full software-triggered GrabSync to the current display; results are
        /// ignored and the loop ends on an exception or when live is turned off.
        /// </summary>
        private void StartLive_SwTrig()
        {
            try
            {
                object image = null;
                while (IsLiveOn())
                {
                    GrabSync(_MilCameraDisplay, ref image);
                    Thread.Sleep(CamConfig.LiveDelay_Ms); //gui가 급격하게 업데이트 되는경우도 있어서 sleep이 필요함.
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        public override object GetImageFromDisplay(ICameraDisplay cameraDisplay)
        {
            var milCameraDisplay = cameraDisplay as IMilCameraDisplay;
            // Returns M_NULL rather than throwing when the display holds no image yet.
            if (milCameraDisplay.IsSetImage())
            {
                return milCameraDisplay.GetImage();
            }
            else
            {
                LOG.FuncE("Image of milCameraDisplay is null.");
                return MIL.M_NULL;
            }
        }

        /// <summary>
        /// MIL calls this on its own thread for each filled ring buffer. On an exception it returns
        /// -1000000 without setting the completion flag, so a waiting grab runs into its timeout.
        /// </summary>
        private MIL_INT HookHandler(MIL_INT HookType, MIL_ID HookId, IntPtr HookDataPtr)
        {
            try
            {
                //Get Current Mil Buffer Index
                PrintHookLog(HookId);

                // The hook copies the buffer the digitizer just filled into _OriginalImage, which
                // stays the buffer allocated in AllocImages.
                MIL_ID modifiedImage = MIL.M_NULL;
                // M_MODIFIED_BUFFER with M_BUFFER_ID returns the ID of the ring buffer that was
                // just filled.
                MIL.MdigGetHookInfo(HookId, MIL.M_MODIFIED_BUFFER + MIL.M_BUFFER_ID, ref modifiedImage);
                MilEnvironment.CopyImage(modifiedImage, _OriginalImage);
                // Setting the flag last means a waiting GetGrabImage only sees completion once
                // _OriginalImage already holds the new frame.
                SetHookCompleted(true);
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        /// <summary>
        /// Only logs the index: during flying, MdigProcess writes straight into _ProcImages, so
        /// frames are not copied out. When child images are enabled those are children of
        /// _ParentImage, and the tiles land in the parent buffer.
        /// </summary>
        private MIL_INT FlyingHookHandler(MIL_INT HookType, MIL_ID HookId, IntPtr HookDataPtr)
        {
            try
            {
                MIL_ID bufferIndex = MIL.M_NULL;
                MIL.MdigGetHookInfo(HookId, MIL.M_MODIFIED_BUFFER + MIL.M_BUFFER_INDEX, ref bufferIndex);
                LOG.D($"MilBufferIndex : {bufferIndex}");
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        private void PrintHookLog(MIL_ID hookId)
        {
            // Skipped while live is on, so the live loop does not write a log line for every
            // frame.
            if(!IsLiveOn())
            {
                MIL_ID bufferIndex = MIL.M_NULL;
                MIL.MdigGetHookInfo(hookId, MIL.M_MODIFIED_BUFFER + MIL.M_BUFFER_INDEX, ref bufferIndex);
                LOG.D($"Hook Buffer Index : {bufferIndex}");
            }
        }

        /// <summary>
        /// Logs the frame rate the digitizer reports, to one decimal, e.g. 29.97 is shown as 30.0.
        /// </summary>
        private void PrintFrameLog()
        {
            try
            {
                double frameRate = 0;
                MIL.MdigInquire(_Digitizer, 6607, ref frameRate);
                LOG.FuncI($"Frame Rate : {frameRate:0.0} [f/s]");
            }
            catch(Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// For each enabled child entry it sets the exposure to (PosIdx + 1) × 5 ms, e.g. PosIdx 0
        /// gives 5 ms and PosIdx 3 gives 20 ms, grabs by software trigger, and copies the frame
        /// into _ProcImages[PosIdx]. It then returns the parent image; the last exposure set stays
        /// active afterwards.
        /// </summary>
        public override int VerifyChildImage(ICameraDisplay cameraDisplay, ref object image)
        {
            try
            {
                SetDisplay(cameraDisplay as IMilCameraDisplay);

                foreach (var childBufRowCol in CamConfig.ChildImage.ChildBufRowCols)
                {
                    if (!childBufRowCol.Enabled) continue;

                    SetExposure((childBufRowCol.PosIdx + 1) * 5);
                    Thread.Sleep(50);       //Trigger -> change parameter -> catpure anyway, so need sleep

                    object childImage = null;
                    GrabSync(_MilCameraDisplay, ref childImage);

                    // Out-of-range positions are logged and skipped, so the other tiles are still
                    // filled.
                    if (_ProcImages.Length > childBufRowCol.PosIdx)
                    {
                        MilEnvironment.CopyImage((MIL_ID)childImage, (MIL_ID)_ProcImages[childBufRowCol.PosIdx]);
                    }
                    else
                    {
                        LOG.FuncE("[ERROR] _ProcImages.Length <= childBufRowCol.PosIdx");
                    }
                }

                image = GetParentImage();

            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return 0;
        }

        private void SetDisplayImage()
        {
            // With no display set, grabbing still works and only the display update is skipped.
            if (_MilCameraDisplay == null)
                return;

            if (IsLiveOn())
            {
                _MilCameraDisplay.SetImage(_CroppedLiveImage);
            }
            else
            {
                _MilCameraDisplay.SetImage(_CroppedImage);
            }
        }

        /// <summary>
        /// Passes the filtered target by ref, so the tool may replace that buffer ID; later steps
        /// read the field after this call.
        /// </summary>
        private void FlipAndRotateImage()
        {
            if (_OriginalImage == MIL.M_NULL)
            {
                LOG.FuncE("_OriginalImage is null.");
                return;
            }

            if (IsLiveOn())
            {
                _MilImgFlipAndRotationTool.FlipAndRotation(_OriginalImage, ref _FilteredLiveImage);
            }
            else
            {
                _MilImgFlipAndRotationTool.FlipAndRotation(_OriginalImage, ref _FilteredImage);
            }
        }

        /// <summary>
        /// Replaces the cropped field with the buffer returned by MilEnvironment.CropImage for the
        /// current crop ROI, and that buffer is what GetGrabImage returns.
        /// </summary>
        private void CropImage()
        {
            var cropRoi = GetCropRoi();
            if (IsLiveOn())
            {
                _CroppedLiveImage = MilEnvironment.CropImage(_FilteredLiveImage, cropRoi);
            }
            else
            {
                _CroppedImage = MilEnvironment.CropImage(_FilteredImage, cropRoi);
            }
        }

        /// <summary>
        /// MilProcImages is allocated in every mode. Only when the config does not force a software
        /// trigger are old _ProcImages freed and, if ChildImage is enabled, a parent buffer and its
        /// children allocated. The returned list holds just those two codes and is empty otherwise.
        /// </summary>
        private List<int> AllocProcImages()
        {
            List<int> ret = new List<int>();

            AllocProcImage(ref MilProcImages);

            if (!CamConfig.IsAlwaysSwTrigger())
            {
                if (_ProcImages?.Length > 0)
                {
                    MilEnvironment.FreeProcImages(_ProcImages.Length, _ProcImages);
                }

                if (CamConfig.ChildImage.Enabled)
                {
                    ret.Add(MilEnvironment.Instance.AllocParentImage(CamConfig, ref _ParentImage));
                    ret.Add(MilEnvironment.Instance.AllocChildImages(CamConfig, _ParentImage, ref _ProcImages));
                }
            }

            return ret;
        }

        /// <summary>
        /// Does nothing unless flying is enabled. It frees any previous buffer, then allocates a
        /// mosaic of col × row frames, e.g. 1280×1024 frames with 3 columns and 2 rows gives
        /// 3840×2048, cleared to 0.
        /// </summary>
        private void AllocFlyingImage(ref MIL_ID flyingImage, int row, int col) 
        {
            try
            {
                if (!IsFlyingEnabled()) { return; }

                if (flyingImage != MIL.M_NULL)
                {
                    MilEnvironment.FreeImage(flyingImage);
                }

                int width = CamConfig.ImageSize.Width * col;
                int height = CamConfig.ImageSize.Height * row;

                MIL.MbufAlloc2d(MilEnvironment.Instance.GetSystem(CamConfig.CamConnConfig.BoardType, CamConfig.CamConnConfig.BoardSlotPos),
                    width, height,
                    8, 60,
                    ref flyingImage);

                if (flyingImage == MIL.M_NULL)
                {
                    LOG.FuncE("_FlyingImage is null");
                    return;
                }

                MIL.MbufClear(flyingImage, 0.0);
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        private void FreeFlyingImage(ref MIL_ID flyingImage)
        {
            try
            {
                // Also a no-op when flying is disabled, so the buffer is freed only while flying
                // stays enabled in the config.
                if (!IsFlyingEnabled()) { return; }

                MilEnvironment.FreeImage(flyingImage);
                flyingImage = MIL.M_NULL;
            }
            catch(Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// Refuses while flying is disabled or running, or when the parent is null, because
        /// re-creating children under a running process would change the buffers it writes into.
        /// The slot array is created once, sized to ChildBufRowCols.
        /// </summary>
        private int AllocFlyingChildImages(MIL_ID flyingImage, ref MIL_ID[] flyingChildImages)
        {
            try
            {
                if (!IsFlyingEnabled())
                {
                    return -1000000;
                }

                if (IsFlyingStart())
                {
                    return -1000000;
                }

                if (flyingImage == MIL.M_NULL)
                {
                    LOG.FuncE("flyingImage is null");
                    return -1000000;
                }


                if (flyingChildImages == null)
                {
                    // Child image는 모든 FOV에 대해서 미리 메모리 할당을 해둔다.
                    flyingChildImages = new MIL_ID[CamConfig.ChildImage.ChildBufRowCols.Count];
                    for (int i = 0; i < flyingChildImages.Length; ++i)
                    {
                        flyingChildImages[i] = MIL.M_NULL;
                    }
                }

                int width = CamConfig.ImageSize.Width;
                int height = CamConfig.ImageSize.Height;

                for (int i = 0; i < CamConfig.ChildImage.ChildBufRowCols.Count; i++)
                {
                    int col = CamConfig.ChildImage.ChildBufRowCols[i].ColIdx;
                    int row = CamConfig.ChildImage.ChildBufRowCols[i].RowIdx;

                    // Each child is one frame-sized window, e.g. 1280×1024 frames with row 1, col
                    // 2 place the child at left 2560, top 1024.
                    int left = col * width;
                    int top = row * height;

                    // A child already in the slot is freed before a new one is created there, so
                    // re-running this does not stack children.
                    if (flyingChildImages[i] != MIL.M_NULL)
                    {
                        MilEnvironment.FreeImage(flyingChildImages[i]);
                    }
                    MIL.MbufChild2d(flyingImage, left, top, width, height, ref flyingChildImages[i]);
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return (int)eCameraErrorCode.Success;
        }

        private void FreeFlyingChildImages(ref MIL_ID[] flyingChildImages)
        {
            try
            {
                if (!IsFlyingEnabled())
                {
                    return;
                }

                // Skips null arrays; after freeing it nulls the caller's array through ref so the
                // next allocation rebuilds it.
                if (flyingChildImages == null)
                {
                    return;
                }

                for (int i = 0; i < flyingChildImages.Length; i++)
                {
                    MilEnvironment.FreeImage(flyingChildImages[i]);
                    flyingChildImages[i] = MIL.M_NULL;
                }

                flyingChildImages = null;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// Requires activation and flying enabled; when flying is not running it returns Success
        /// without changes. Return codes of the stop and restart calls are not checked, so only an
        /// exception makes this fail.
        /// </summary>
        public override int StopFlying(object param = null)
        {
            if (!IsActivated || !IsFlyingEnabled())
            {
                return -1000000;
            }

            try
            {
                lock (LockThis)
                {
                    if (!IsFlyingStart())
                    {
                        return (int)eCameraErrorCode.Success;
                    }

                    //Flying Process Global Variable : Flying Hook 종료 -> 일반 Hook 시작 -> Value Update.
                    StopFlyingMdigProcess();
                    StartGrabMdigProcess();

                    SetFlyingStart(false);

                    var sw = Stopwatch.StartNew();
                    LOG.I("T/T Flip Start");

                    //Grab Hook을 다시 등록해주는 과정에 Proc Images Flip.
                    for (int i = 0; i < _ProcImages.Length; i++)
                    {
                        MIL_ID img = (MIL_ID)_ProcImages[i];
                        _MilImgFlipAndRotationTool.FlipAndRotation(img, ref img);
                    }


                    sw.Stop();
                    LOG.I($"T/T Flip : {sw.ElapsedMilliseconds} ms");
                }

            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return (int)eCameraErrorCode.Success;
        }

        /// <summary>
        /// Returns -1000000 when flying is disabled, which Dispose ignores. The stop passes the
        /// flying delegate and user-data handle, matching StartFlyingMdigProcess, and converts the
        /// object array to MIL_IDs the same way.
        /// </summary>
        private int StopFlyingMdigProcess()
        {
            try
            {
                lock (LockThis)
                {
                    if (!IsFlyingEnabled())
                    {
                        return -1000000;
                    }
                    MIL.MdigControl(_Digitizer, 5364, (MIL_INT)5);
                    if (_ProcImages?.Length > 0)
                    {
                        MIL.MdigProcess(_Digitizer, Array.ConvertAll(_ProcImages, item => (MIL_ID)item), _ProcImages.Length, MIL.M_STOP, MIL.M_SYNCHRONOUS, _FlyingHookFuncPtr, GCHandle.ToIntPtr(_FlyingUserDataHandle));
                    }

                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return (int)eCameraErrorCode.Success;
        }

        /// <summary>
        /// Under LockThis it clears the parent, stops live, stops the normal and flying processes,
        /// selects the trigger, starts the flying process and sets the running flag. Each step is
        /// timed and logged, and return codes are not checked.
        /// </summary>
        public override int StartFlying(FovInfo fovInfo, object param = null)
        {
            if (!IsActivated || !IsFlyingEnabled())
            {
                return -1000000;
            }

            try
            {
                lock (LockThis)
                {
                 
                    //----------------------- STOP PROCESS --------------------------
                    var sw = Stopwatch.StartNew();

                    MilEnvironment.ClearImage(_ParentImage);    // 이전 버퍼 이미지를 클리어
                    sw.Stop();
                    LOG.I($"ClearImage {sw.ElapsedMilliseconds} msec");

                    sw.Restart();
                    StopLive();                                 // (1) Live 가 켜져있다면 중단.
                    sw.Stop();
                    LOG.I($"StopLive Process {sw.ElapsedMilliseconds} msec");

                    sw.Restart();
                    StopGrabMdigProcess();                      // (2) Hook(Grab) 중단.
                    sw.Stop();
                    LOG.I($"StopGrabMdigProcess Process {sw.ElapsedMilliseconds} msec");

                    sw.Restart();
                    StopFlyingMdigProcess();                    // (3) Flying 중단.
                    sw.Stop();
                    LOG.I($"StopFlyingMdigProcess Process {sw.ElapsedMilliseconds} msec");


                    //----------------------- START PROCESS --------------------------
                    //---트리거 모드에 따른 SW or HW 트리거 셋팅.
                    if (CamConfig.IsAlwaysSwTrigger())
                    {
                        SetSwTrigger();                         // sw trigger를 사용 하기에 항상 sw trigger로 설정해줌
                    }
                    else
                    {
                        SetHwTrigger();
                    }

                    sw.Restart();
                    StartFlyingMdigProcess();                   // (1) Flying Hook 기반 촬상 시작.
                    sw.Stop();
                    LOG.I($"StartFlyingMdigProcess {sw.ElapsedMilliseconds} msec");

                    SetFlyingStart(true);
                }

            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return (int)eCameraErrorCode.Success;
        }

        /// <summary>
        /// Mirrors StartGrabMdigProcess, but runs over _ProcImages with FlyingHookHandler. When
        /// _ProcImages is null nothing starts, yet it still returns Success, and StartFlying then
        /// marks flying as running.
        /// </summary>
        private int StartFlyingMdigProcess()
        {
            try
            {
                //https://faq.matrox.com/?l=ko&c=SUPRT&p=FAQSP&d=FP&a=5&i=13847&b=general%20knowledge
                //sw,hw trigger variable 초기화 
                lock (LockThis)
                {
                    _FlyingHookData.HookDigitizer = _Digitizer;
                    _FlyingHookData.HookImage = _OriginalImage;
                    _FlyingHookData.HookCnt = 0;

                    if (!_FlyingUserDataHandle.IsAllocated)
                    {
                        _FlyingUserDataHandle = GCHandle.Alloc(_FlyingHookData);
                    }

                    if (_FlyingHookFuncPtr == null)
                    {
                        _FlyingHookFuncPtr = new MIL_DIG_HOOK_FUNCTION_PTR(FlyingHookHandler);
                    }

                    if (_ProcImages != null)
                    {
                        MIL.MdigProcess(_Digitizer, Array.ConvertAll(_ProcImages, item => (MIL_ID)item), _ProcImages.Length, MIL.M_START, MIL.M_DEFAULT, _FlyingHookFuncPtr, GCHandle.ToIntPtr(_FlyingUserDataHandle));
                    }
                }

            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return -1000000;
            }

            return (int)eCameraErrorCode.Success;
        }

        private bool IsFlyingEnabled()
        {
            // Read from the config on every call, so a config change takes effect without
            // re-activation.
            return CamConfig.TriggerMode.IsFlying;
        }

        private bool IsFlyingStart()
        {
            // LockThis is a Monitor lock and can be re-entered, so callers that already hold it,
            // such as StopFlying and AllocFlyingChildImages, can call this safely.
            lock (LockThis)
            {
                return IsActivated && IsFlyingEnabled() && _IsFlyingRunning;
            }
        }

        private void SetFlyingStart(bool isFlyingStart)
        {
            lock (LockThis)
            {
                // When flying is disabled the request is ignored and the flag keeps its previous
                // value.
                if (IsFlyingEnabled())
                {
                    _IsFlyingRunning = isFlyingStart;
                }
            }
        }

        /// <summary>
        /// Returns M_NULL when no license is valid. Otherwise it returns a new cleared 8-bit buffer
        /// of the given size on the given system, which the caller owns; nothing in this class
        /// frees it.
        /// </summary>
        public static MIL_ID GetCompatibleGrayImageBuffer(ImageSize imageSize, MIL_ID systemId)
        {
            if (!MilEnvironment.Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            MIL_ID compatibleGrayImage = MIL.M_NULL;

            MIL.MbufAlloc2d(systemId, imageSize.Width, imageSize.Height, 8,
                            60, ref compatibleGrayImage);
            MIL.MbufClear(compatibleGrayImage, 0.0);

            return compatibleGrayImage;
        }

        private void SwTriggerOn()
        {
            // Not fired before activation completes, so a software grab made then just times out.
            if (!IsActivated)
            {
                return;
            }

            try
            {
                //https://www.matrox.com/imaging/en/knowledge_center/faq/mil/sws_mil/SWS_MIL_FAQ360/
                 if (CamConfig.CamConnConfig.BoardType == eBoardType.GEN_TL)      //SapphireM sw trigger
                {
                    MIL.MdigControl(_Digitizer, 132173, MIL.M_ON);
                }                 
                else if (CamConfig.CamConnConfig.BoardType == eBoardType.GEV)   //SapphireM 1.3MP sw trigger
                {
                    MIL.MdigControl(_Digitizer, 4209, (MIL_INT)1);
                }
                else
                {
                    LOG.FuncE("Check Cam BoardType");
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// A class rather than a struct, so GCHandle.Alloc refers to this same object whose fields
        /// are filled in before each start.
        /// </summary>
        private class HookDataStruct
        {
            public MIL_ID HookDigitizer;
            public MIL_ID HookImage;
            public int HookCnt;
        }
    }
}
