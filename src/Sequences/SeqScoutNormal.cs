/*
 * Runs one field-scout pass as a step sequence: the scanner's galvo is pointed at each enabled
 * scout field in turn, a camera frame is grabbed there, and each frame is pasted into one shared
 * field image. Builder wires the steps in a fixed order: enter and init, gate check, capture loop,
 * save, result flag, completion. The steps share state through instance fields and the
 * SequenceContext result key. Sequence_Enter must run first because it fills _InitParam, the
 * devices and the static scout lists that every later step reads. When the pass ends, the field
 * image buffer is either handed to the welding data in real-time mode or freed.
 */
using Aurora.Api;
using AuroraLaserScanner;
using Matrox.MatroxImagingLibrary;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VisionCommon;
using WeldingCommon.Alarm;
using GUI;
using WeldingCommon.Settings;
using WeldingCommon.Utils;

namespace WeldingCommon.Sequences
{
    public class SeqScoutNormal
    {
        /// <summary>
        /// Logger 생성
        /// </summary>
        private static readonly Logger Log = new Logger(nameof(SeqScoutNormal));



        #region ==( PREPROCESSORS )===========================================

        /// <summary>
        /// Keys for values this sequence stores in the shared SequenceContext; the class-name
        /// suffix keeps them apart from other sequences' keys.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_" + nameof(SeqScoutNormal);
            public const string KEY_SEQUENCE_START_TIME = "KEY_SEQUENCE_START_TIME_" + nameof(SeqScoutNormal);
        }

        /// <summary>
        /// Step names double as node ids in Builder and as the return values of the
        /// CheckInitCondition decision, so they must stay unique and match exactly.
        /// </summary>
        private const string SEQ_ENTER = "[SeqScoutNormal] SEQ_ENTER";
        private const string SEQ_CHECK_INIT_CONDITION = "[SeqScoutNormal] Check Init Condition";
        private const string SEQ_CAPTURE_NEXT_POSITION = "[SeqScoutNormal] Capture Next Position";
        private const string SEQ_CHECK_SCOUT_COUNT = "[SeqScoutNormal] Check Scout Count";
        private const string SEQ_SAVE_IMAGE_FILE = "[SeqScoutNormal] Save Image File";
        private const string SEQ_SAVE_RESULT_DATA = "[SeqScoutNormal] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT = "[SeqScoutNormal] Write Completion PLC Bit";
        private const string SEQ_COMPLETE = "[SeqScoutNormal] SEQ_COMPLETE";
        #endregion

        #region ==( FIELD )===================================================

        // GLOBAL

        private MIL_ID _GrabImage = MIL.M_NULL;             // 젯과 카메라가 찍은 그랩 이미지

        private MIL_ID _ScannerFieldImage = MIL.M_NULL;     // 스캐너 위치에 갤보 시스템으로 찍은 스캔 이미지


        // INSTACNE

        private SeqScoutNormal_InitParam _InitParam;
        /// <summary>
        /// Set by InitDev; every scanner call in later steps goes through this reference.
        /// </summary>
        private Scanner _Scanner;
        private SystemParameter _SystemParameter;
        private FovRecipe _FovRecipe;
        private CameraAgentBase _CameraAgent;
        private ICameraDisplay _CameraDisplay;
        private CamConfig _CamConfig;
        private int _ScoutNo;
        private Stopwatch _StopWatchTotal;
        /// <summary>
        /// Receives the allocated buffer from AllocParentImage as an object before it is cast to
        /// MIL_ID in _ScannerFieldImage.
        /// </summary>
        private object scannerFieldImage_obj;

        // STATIC
        private static List<ChildBufRowCol> _ChildBufRowCols = null;
        /// <summary>
        /// Static, so shared by every instance; InitSequenceVariable overwrites both lists on each
        /// run.
        /// </summary>
        private static List<int> _ScoutNoList = new List<int>();

        #endregion
        /// <summary>
        /// Decision steps return the name of the next step, so CheckInitCondition can jump straight
        /// to SEQ_COMPLETE through the second flow.
        /// </summary>
        public SequenceBuilder Builder()
        {
            SequenceBuilder builder = new SequenceBuilder(1000);

            builder.AddAction(SEQ_ENTER, Sequence_Enter);
            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);
            builder.AddAction(SEQ_CAPTURE_NEXT_POSITION, CaptureNextPosition);
            builder.AddAction(SEQ_SAVE_IMAGE_FILE, SaveImageFile);
            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // 시퀀스 플로우
            builder.Flows(builder.Init > builder[SEQ_ENTER] > builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_CAPTURE_NEXT_POSITION] > 
                builder[SEQ_SAVE_IMAGE_FILE] > builder[SEQ_SAVE_RESULT_DATA] > 
                builder[SEQ_WRITE_COMPLETION_PLC_BIT] >
                builder[SEQ_COMPLETE]);

            // Bypass path used when the gate check fails; the capture and save steps are skipped,
            // but Complete still runs so devices are restored and the alarm is raised.
            builder.Flows(builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_COMPLETE] > builder.Final);
            
            // 강제 종료시 호출
            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);

            return builder;
        }

        /// <summary>
		/// 스카우트 순서 정렬된 No List 
		/// </summary>
		private List<int> GenerateSortedScoutNoList(List<ChildBufRowCol> childBufRowCols)
        {
            // Pairs each field's list index with its PosIdx, then sorts by PosIdx, so the capture
            // order follows PosIdx rather than list order. For example, PosIdx values [2, 0, 1]
            // give the index order [1, 2, 0]. OrderBy is stable, so equal PosIdx values keep their
            // original list order.
            List<(int ScoutNo, int PosIdx)> origIndexItems = childBufRowCols.Select((childBufRowCol, index) => (ScoutNo: index, PosIdx: childBufRowCol.PosIdx)).ToList();
            List<(int ScoutNo, int PosIdx)> sortedItems = origIndexItems.OrderBy(item => item.PosIdx).ToList();
            List<int> sortedScoutNos = sortedItems.Select((item) => item.ScoutNo).ToList();

            return sortedScoutNos;
        }
        #region ========== 시퀀스 단계별 함수 ==========

        private SequenceActionResult Sequence_Enter(
            SequenceContext context, string id, SequenceActionResult param)
        {
           
            Log.I("SeqScoutNormal Start", nameof(Sequence_Enter));
            // Expects the sequence to be started with a SeqScoutNormal_InitParam; later steps read
            // ScoutSeqParams and IsRealTimeScout from it.
            _InitParam = param.Param as SeqScoutNormal_InitParam;
            _SystemParameter = context.GetSetting<SystemParameter>("SystemParameterTELVINIX");

            // InitDev must run before CheckDeviceReady and InitializeDeviceStatus, which use
            // _Scanner.
            InitDev(context);

            // 시퀀스 운영에 필요한 장치들 상태 확인
            if (!CheckDeviceReady(context))
            {
                AlarmManager.Alarm(201001, true);
                Log.E("The devices are not active.", nameof(Sequence_Enter));
                // Returns null instead of SequenceAction.Ok after raising the alarm.
                return null;
            }

            // 시퀀스 운영에 필요한 변수 초기화
            if (!InitSequenceVariable(context))
            {
                AlarmManager.Alarm(201002, true);
                return null;
            }
            
            // The total timer starts only after both checks pass; RestoreDeviceStatus stops it and
            // logs the total.
            _StopWatchTotal = new Stopwatch();
            _StopWatchTotal.Start();
            return SequenceAction.Ok();
        }

        private bool InitSequenceVariable(SequenceContext context)
        {
            _FovRecipe           = VisionRecipeManager  .GetFovRecipe   (_InitParam.ScoutSeqParams.FovInfo);
            _CameraAgent         = CameraAgentManager   .GetCameraAgent (_InitParam.ScoutSeqParams.FovInfo);
            _CameraDisplay       = CameraDisplayManager .GetDisplay     (_InitParam.ScoutSeqParams.FovInfo, _InitParam.ScoutSeqParams.DisplayType);
            // The camera config is always taken from Cam0, regardless of FovInfo.
            _CamConfig           =      VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;

            // Allocates a new full-size buffer for each run, sized from the camera config;
            // RestoreDeviceStatus either frees it or hands it to the welding data.
            MilCommon.MilEnvironment.Instance.AllocParentImage(_CamConfig, out scannerFieldImage_obj);
            _ScannerFieldImage = (MIL_ID)scannerFieldImage_obj;

            MainPage mainPage = CommonHelper.GetMainPage();

            #region ==( CHILD BUF ROW COLS )=======================

            _ChildBufRowCols = mainPage.LoadScoutField();
            // Indexes into _ChildBufRowCols, in PosIdx order, consumed by CaptureNextPosition.
            _ScoutNoList = GenerateSortedScoutNoList(_ChildBufRowCols);
            // Reset to 0 here and used only as the file-name prefix in SaveImageFile, so that
            // prefix is 1.
            _ScoutNo = 0;
            #endregion

            return true;
        }


        /// <summary>
		/// SequenceContext 로부터 스캐너를 얻어와서 이를 로컬 변수에 할당한다.
		/// </summary>
		/// <param name="context"></param>
		private void InitDev(SequenceContext context)
        {
            _Scanner = context.GetLaserScanner();
        }

        private bool CheckDeviceReady(SequenceContext context)
        {
            
            // 시퀀스 운영에 반드시 필요한 장치들
            var devices = new List<string>() { "Scanner" };

            var result = true;
            foreach (var device in devices)
            {
                // The device name is used as a key into context.Devices. Any inactive device makes
                // the result false, but the loop still checks the rest.
                if (!context.Devices[device].IsActivated)
                {
                    result = result && false;
                }
            }
            return result; 
        }

        private bool CheckCondition()
        {
            // Both checks must pass: the interlock check first, then the device setup, which is
            // only applied after the interlock passes.
            if (CheckCondition_Interlock())
            {
                if (InitializeDeviceStatus())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Interlock의 조건을 체크하는 함수
        /// </summary>
        private bool CheckCondition_Interlock()
        {
            // Returns true unconditionally, so the gate outcome depends on InitializeDeviceStatus
            // alone.
            return true;
        }


        /// <summary>
        /// Scanner Parameter로부터 장비를 제어하는 함수
        /// </summary>
        private bool InitializeDeviceStatus()
        {
            // Variable을 장비에 적용 
            _Scanner.SetJumpSpeed(_SystemParameter.FieldScanJumpSpeed);
            // Jump speed is applied through both SetJumpSpeed and SetJumpSpeedCtrl with the same
            // FieldScanJumpSpeed value, and correction table 1 is selected before any move.
            _Scanner.SelectCorrectionTable(1);

            // Live view is stopped before the capture step grabs frames with GrabSync.
            _CameraAgent.StopLive();

            _Scanner.SetJumpSpeedCtrl(_SystemParameter.FieldScanJumpSpeed);

            _Scanner.SetScannerDelay(500u, 0u, 0u);
            return true;
        }

        private string CheckInitCondition(
            SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            if (!CheckCondition())
            {
                AlarmManager.Alarm(201003, true);
                Log.E("Condition is not in state to start sequence.", nameof(CheckInitCondition));
                // Stores an explicit false so Complete raises the failure alarm on this path.
                context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, false);

                return SEQ_COMPLETE;
            }
            else
            {
                var seqStartTime = DateTime.Now;
                context.PutValue(ContextKey.KEY_SEQUENCE_START_TIME, seqStartTime);

                Log.D("DoCrossLaserShot Sequence CheckInitCondition", nameof(CheckInitCondition));
                return SEQ_CAPTURE_NEXT_POSITION;
            }
        }

        private SequenceActionResult CaptureNextPosition(
            SequenceContext context, string id, SequenceActionResult param)
        {
            
            // Walks fields in sorted order; disabled fields are skipped, so their area in the
            // field image keeps whatever was in the buffer.
            foreach (var scoutNo in _ScoutNoList)
            {
                if (_ChildBufRowCols[scoutNo].Enabled == false)
                {
                    continue;
                }

                var captureStopwatch = new Stopwatch();
                captureStopwatch.Start();

                Log.I($"Start No.{scoutNo + 1} Field Scan");

                // 옵셋 미리 적용시켜주기. 2024.02.23 
                var scanPosX = ((DoublePoint)_ChildBufRowCols[scoutNo].MotorPos).X + ((DoublePoint)_ChildBufRowCols[scoutNo].MotorPosOffset).X;
                // The target is the motor position plus its offset. For example, MotorPos (10, -5)
                // with offset (0.2, 0.1) gives a jump to (10.2, -4.9).
                var scanPosY = ((DoublePoint)_ChildBufRowCols[scoutNo].MotorPos).Y + ((DoublePoint)_ChildBufRowCols[scoutNo].MotorPosOffset).Y;

                Log.I($"Move No.{scoutNo + 1} Field Scan Pos(X,Y:{scanPosX},{scanPosY})");

                _Scanner.JumpAbs(posX: scanPosX, posY: scanPosY, eFunctionType.eSet);
                
                int delay = 50;
                // A fixed 50 ms wait after the absolute jump, before the grab.
                Thread.Sleep(delay);
                Log.I($"Complete No.{scoutNo + 1} ScannerMove Position") ;

                Log.I($"Start Grab No.{scoutNo + 1} Field Scan Image");
                Stopwatch grabStopwatch = Stopwatch.StartNew();

                // 그랩해오기
                object grabImageFromCam = null;
                // GrabSync fills grabImageFromCam with the frame, which is then cast to MIL_ID.
                _CameraAgent.GrabSync(_CameraDisplay, ref grabImageFromCam);
                grabStopwatch.Stop();
                Log.I($"Complete Grab No.{scoutNo + 1} Field Scan Image. Grab Completed : {grabStopwatch.ElapsedMilliseconds} msec");

                MIL_INT X1 = _ChildBufRowCols[scoutNo].Rect.X;
                MIL_INT Y1 = _ChildBufRowCols[scoutNo].Rect.Y;

                // Pastes the grabbed frame into the shared field image with its top-left at the
                // field's Rect.X and Rect.Y. MbufCopyClip clips any part that falls outside the
                // destination buffer.
                MIL.MbufCopyClip((MIL_ID)grabImageFromCam, _ScannerFieldImage, X1, Y1);
                captureStopwatch.Stop();
                Log.I($"Complete No.{scoutNo + 1} Field Scan, Time: {captureStopwatch.ElapsedMilliseconds} msec");
            }
            return SequenceAction.Ok();
        }

        private SequenceActionResult SaveImageFile(
            SequenceContext context, string id, SequenceActionResult param)
        {

            // Returns the scanner to (0, 0) on both branches, before deciding whether to save.
            _Scanner.JumpAbs(0, 0, eFunctionType.eSet);
            Log.I($"Complete Scanner mover Origin");

            if (_InitParam.IsRealTimeScout)
            { 
                Log.I($"When Real Time Scout Seq is running, Pass Save Image File");
            }
            else
            {
                Log.I($"Start to store completed field scan image");
                // 이미지 파일 경로 정해서, 이미지가 저장될 경로
                string scannerFieldImageFile = Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"),
                    "_vision", "FieldScanImage", $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}/{_ScoutNo + 1}_{DateTime.Now.ToString("HHmmss")}.PNG");

                // The path is stored in the system parameters and persisted through
                // context.Settings.Save, so the last saved image location survives the run.
                _SystemParameter.ScannerFieldImageFile = scannerFieldImageFile;
                ImageUtil.SaveFieldScanImageJPG(_ScannerFieldImage, _SystemParameter.ScannerFieldImageFile, 10, false);

                context.Settings.Save("SystemParameterTELVINIX", _SystemParameter, $"{nameof(SeqScoutNormal)}");
            }

            return SequenceAction.Ok();
        }

        private SequenceActionResult SaveResultData(
            SequenceContext context, string id, SequenceActionResult param)
        {
            // The only place that stores true; Complete reads this key to decide success.
            context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, true);
            return SequenceAction.Ok();
        }

        private SequenceActionResult WriteCompletionPLCBit(
            SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D("SeqMarkGrid Sequence WriteCompletionPLCBit", nameof(WriteCompletionPLCBit));

            return SequenceAction.Ok();
        }

        private SequenceActionResult Complete(
            SequenceContext context, string id, SequenceActionResult param)
        {

            // Runs on both the normal and the bypass path, so the field buffer is always released
            // or handed over and the total time is logged.
            RestoreDeviceStatus();
            Log.I($"ScoutNormal Complete", nameof(Complete));
            // If the key was never written, result stays false and the failure alarm is raised.
            context.TryGetValue(ContextKey.KEY_SEQUENCE_RESULT, out bool result);
            // Success belongs to the OutParam base, since SeqScoutNormal_OutParam declares no
            // members.
            var outParam = new SeqScoutNormal_OutParam { Success = result };
            if(!result)
            {
                AlarmManager.Alarm(201000, true);
            }
            Log.D("ScoutNormal Sequence Complete", nameof(Complete));
            return SequenceAction.Ok(outParam);
        }
        #endregion =============================

        #region ==( UTILITIES )================================================

        private bool RestoreDeviceStatus()
        {
            // 스캔 이미지를 그랩이미지, 스캐너 필드이미지로 저장
            if (_InitParam.IsRealTimeScout)
            {
                // In real-time mode the buffer is not freed; ownership passes to the current
                // welding data's ScannerFiledImage.
                Status.GetProcessingWeldingData().ScannerFiledImage = _ScannerFieldImage;
            }
            else
            {
                MIL.MbufFree(_ScannerFieldImage);
            }

            _StopWatchTotal.Stop();
            // Logs seconds, e.g. 2350 ms becomes 2.35.
            Log.I($"Total Field Scan Time([s]: {_StopWatchTotal.ElapsedMilliseconds / 1000f})");

            return true;
        }

        /// <summary>
        /// Only logs; devices are not restored and the field buffer is not released here.
        /// </summary>
        private void OnForceError(SequenceContext arg1, string arg2)
        {
            Log.E($"SeqScoutNormal Sequence is stopped", nameof(OnForceError));
        }

        /// <summary>
        /// Only logs, like OnForceError.
        /// </summary>
        private void OnStopped(SequenceContext obj)
        {
            Log.E($"SeqScoutNormal Sequence is stopped", nameof(OnStopped));
        }

        #endregion =============================
    }

    public class SeqScoutNormal_InitParam : InitParam
    {
        /// <summary>
        /// Chooses between skipping the file save and handing the buffer on, or saving to disk and
        /// freeing the buffer.
        /// </summary>
        public bool IsRealTimeScout { get; set; } = false;
        public ScoutSeqParams ScoutSeqParams { get; set; }
    }
    public class SeqScoutNormal_OutParam : OutParam { }
}
