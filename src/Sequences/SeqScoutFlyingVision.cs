/*
 * Drives a laser scanner across a set of camera fields in one pass while the camera captures on
 * the fly, then keeps the stitched image. Builder wires the step methods into a fixed chain, and
 * fields set in one step are read by later steps, so the steps must run in that order.
 * Sequence_Enter loads parameters and devices, and CheckInitCondition either continues or branches
 * to Complete. The middle steps position the scanner, build and run a scanner list that pulses a
 * pin at each enabled field, and then save the image. Complete turns the stored result flag into
 * the output parameter and raises an alarm on failure.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aurora.Api;
using AuroraLaserScanner;
using Matrox.MatroxImagingLibrary;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Sequences;

namespace WeldingCommon.Sequences
{
    /// <summary>
    /// Instance fields hold state between the steps of one run, so a single instance is meant to
    /// run one sequence at a time.
    /// </summary>
    public class SeqScoutFlyingVision
    {
        #region Sequence Action ID
        private const string SEQ_ENTER = "[SeqScoutFlyingVision] SEQ_ENTER";
        private const string SEQ_CHECK_INIT_CONDITION = "[SeqScoutFlyingVision] Check Init Condition";
        private const string SEQ_FLYING_VISION_START = "[SeqScoutFlyingVision] Flying Vision Start";
        private const string SEQ_UPLOAD_SCANNER_LIST = "[SeqScoutFlyingVision] Upload Scanner List";
        private const string SEQ_EXECUTE_SCANNER_LIST = "[SeqScoutFlyingVision] Execute Scanner List";
        private const string SEQ_SAVE_IMAGE_FILE = "[SeqScoutFlyingVision] Save Image File";
        private const string SEQ_SAVE_RESULT_DATA = "[SeqScoutFlyingVision] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT = "[SeqScoutFlyingVision] Write Completion PLC Bit";
        private const string SEQ_COMPLETE = "[SeqScoutFlyingVision] SEQ_COMPLETE";
        #endregion Sequence Action ID

        #region Class Variable
        private SeqScoutFlyingVision_InitParam _InitParam = null;
        private Scanner _Scanner = null;
        private WeldingCommon.Settings.SystemParameter _SystemParameter = null;
        private FovRecipe _FovRecipe = null;
        private CameraAgentBase _CameraAgent = null;
        private ICameraDisplay _CameraDisplay = null;
        private CamConfig _CamConfig = null;
        private WeldingCommon.Data.FieldScanParams _FieldScanParams = null;

        /// <summary>
        /// Static, so every instance shares it; InitSequenceVariable reassigns it from the camera
        /// config on each run.
        /// </summary>
        private static List<ChildBufRowCol> _ChildBufRowCols = null;


        private Stopwatch _StopWatchTotal = null;
        private Stopwatch _StopWatchExecute = null;
        private Stopwatch _StopWatchFlyScout = null;

        private int _ScoutRowCount = 0;
        private int _ScoutColumnCount = 0;
        private int _ScoutNo = 0;
        /// <summary>
        /// Scan order of the child buffers, as indices into ChildBufRowCols sorted by PosIdx;
        /// static and rebuilt on each run.
        /// </summary>
        private static List<int> _ScoutNoList = new List<int>();
        #endregion Class Variable
        private static readonly Logger Log = new Logger("SeqScoutFlyingVision");

        /// <summary>
        /// Set by SaveImageFile from the camera agent's parent image and handed to the processing
        /// welding data and the file save.
        /// </summary>
        MIL_ID _FlyingImage = MIL.M_NULL;
        /// <summary>
        /// Each step id is registered to its handler, then linked into the normal chain, and the
        /// builder is returned for the caller to run.
        /// </summary>
        public SequenceBuilder Builder()
        {
            var builder = new SequenceBuilder(1000, true, LogLevel.Info);

            builder.AddAction(SEQ_ENTER, Sequence_Enter);
            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);
            builder.AddAction(SEQ_FLYING_VISION_START, FlyingVisionStart);

            builder.AddAction(SEQ_UPLOAD_SCANNER_LIST, UploadScannerList);
            builder.AddAction(SEQ_EXECUTE_SCANNER_LIST, ExecuteScannerList);

            builder.AddAction(SEQ_SAVE_IMAGE_FILE, SaveImageFile);
            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);

            builder.AddAction(SEQ_COMPLETE, Complete);
            #region Define Sequence Initial Flow
            // The main path, in which each step moves to the next when it returns Ok.
            builder.Flows(
                builder.Init
                > builder[SEQ_ENTER]
                > builder[SEQ_CHECK_INIT_CONDITION]
                > builder[SEQ_FLYING_VISION_START]
                > builder[SEQ_UPLOAD_SCANNER_LIST]
                > builder[SEQ_EXECUTE_SCANNER_LIST]
                > builder[SEQ_SAVE_IMAGE_FILE]
                > builder[SEQ_SAVE_RESULT_DATA]
                > builder[SEQ_WRITE_COMPLETION_PLC_BIT]
                > builder[SEQ_COMPLETE]
            );
            #endregion Define Sequence Initial Flow
            // The failure branch: CheckInitCondition can return SEQ_COMPLETE to skip the vision
            // steps, and Complete then leads to Final.
            builder.Flows(builder[SEQ_CHECK_INIT_CONDITION]
                > builder[SEQ_COMPLETE]
                > builder.Final);

            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);

            return builder;
        }

        #region Private Methods

        /// <summary>
        /// Must run first, because every later step reads _InitParam, _SystemParameter and _Scanner
        /// set here; on a failed device check or init it raises an alarm and returns null instead
        /// of Ok.
        /// </summary>
        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {

            Log.I($"SeqScoutFlyingVision Start", nameof(Sequence_Enter));
            //Handle passed input parameters
            _InitParam = param.Param as SeqScoutFlyingVision_InitParam;

            // The same settings name is used by the Save call in SaveImageFile, which writes the
            // updated image path back.
            _SystemParameter = context.GetSetting<WeldingCommon.Settings.SystemParameter>("SystemParameterTELVINIX");

            InitDev(context);

            if (CheckDeviceReady(context) == false)
            {
                AlarmManager.Alarm(201101);
                Log.E($"The devices are not active.", nameof(Sequence_Enter));
                return null;
            }

            if (InitSequenceVariable(context) == false)
            {
                AlarmManager.Alarm(201102);
                return null;
            }

            _StopWatchTotal = new Stopwatch();
            _StopWatchTotal.Start();
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Resolves the recipe, camera agent, display and Cam0 config from the FOV info in the init
        /// parameters, then builds the scan order; it returns true whenever it completes without
        /// throwing.
        /// </summary>
        private bool InitSequenceVariable(SequenceContext context)
        {

            _FovRecipe = VisionRecipeManager.GetFovRecipe(_InitParam.ScoutSeqParams.FovInfo);
            _CameraAgent = CameraAgentManager.GetCameraAgent(_InitParam.ScoutSeqParams.FovInfo);
            _CameraDisplay = CameraDisplayManager.GetDisplay(_InitParam.ScoutSeqParams.FovInfo, _InitParam.ScoutSeqParams.DisplayType);
            _CamConfig = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;
            _ChildBufRowCols = _CamConfig.ChildImage.ChildBufRowCols;

            // Resetting _ScoutNo stops an index from a previous run carrying over.
            _ScoutNoList = GenerateSortedScoutNoList(_ChildBufRowCols);
            _ScoutNo = 0;
            return true;
        }

        private void InitDev(SequenceContext context)
        {
            _Scanner = context.GetLaserScanner();
        }

        /// <summary>
        /// Each name in requiredDevices is looked up in context.Devices, and any device that is not
        /// activated turns the result false.
        /// </summary>
        private bool CheckDeviceReady(SequenceContext context)
        {
            List<string> requiredDevices = new List<string>
            {
                "Scanner",
            };
            bool deviceReady = true;
            foreach (var deviceName in requiredDevices)
            {
                if (context.Devices[deviceName].IsActivated == false)
                {
                    deviceReady &= false;
                }
            }

            return deviceReady;
        }
        /// <summary>
        /// Passes only when the interlock check and the device setup both return true; the setup
        /// runs only after the interlock passes.
        /// </summary>
        private bool CheckCondition()
        {
            if (CheckCondition_Interlock() == true)
            {
                if (InitializeDeviceStatus() == true)
                {
                    return true;
                }
            }
            return false;
        }

        private bool CheckCondition_Interlock()
        {
            return true;
        }

        /// <summary>
        /// Puts scanner correction table 1 in use before any jump or list is built.
        /// </summary>
        private bool InitializeDeviceStatus()
        {
            _Scanner.SelectCorrectionTable(1);
            return true;
        }

        /// <summary>
        /// Decision step that returns the id of the next step: on failure it stores a false result
        /// so Complete reports it, and on success it records the start time and goes on to
        /// FlyingVisionStart.
        /// </summary>
        private string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            if (CheckCondition() == false)
            {
                AlarmManager.Alarm(201103);
                Log.E($"Condition is not in state to start sequence.", nameof(CheckInitCondition));
                context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, false);
                return SEQ_COMPLETE;
            }
            var startTime = DateTime.Now;
            context.PutValue(ContextKey.KEY_SEQUENCE_START_TIME, startTime);
            Log.D("ScoutFlyingVision Sequence CheckInitCondition", nameof(CheckInitCondition));
            return SEQ_FLYING_VISION_START;
        }

        /// <summary>
        /// Only when IsRealTimeScout is false, it moves the scanner at once (stand-alone mode) to
        /// the first field in scan order, so the list begins from there.
        /// </summary>
        private SequenceActionResult FlyingVisionStart(SequenceContext context, string id, SequenceActionResult param)
        {

            if (!_InitParam.IsRealTimeScout)
            {
                // Needs at least one child buffer entry, because index 0 of the sorted list is
                // read directly.
                _ScoutNo = _ScoutNoList[0];

                if (_CamConfig.ChildImage.ChildBufRowCols[_ScoutNo].Enabled)
                {
                    // The target is the nominal motor position plus its offset, for example X 10.0
                    // plus offset 0.5 gives 10.5; the log shows the index plus one.
                    double x = _CamConfig.ChildImage.ChildBufRowCols[_ScoutNo].MotorPos.X + _CamConfig.ChildImage.ChildBufRowCols[_ScoutNo].MotorPosOffset.X;
                    double y = _CamConfig.ChildImage.ChildBufRowCols[_ScoutNo].MotorPos.Y + _CamConfig.ChildImage.ChildBufRowCols[_ScoutNo].MotorPosOffset.Y;

                    Log.I($"Move No.{_ScoutNo + 1} Field Scan Pos(X,Y:{x},{y})", nameof(FlyingVisionStart));
                    _Scanner.JumpAbs(x, y, eFunctionType.eStandAlone);
                }
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Builds the scanner list only when SequenceAutoRunCount is 0; on later runs nothing is
        /// uploaded and ExecuteScannerList runs whatever list is already stored under
        /// WeldingScannerListNo.
        /// </summary>
        private SequenceActionResult UploadScannerList(SequenceContext context, string id, SequenceActionResult param)
        {

            if (_InitParam.SequenceAutoRunCount == 0)
            {
                _Scanner.SetStartList(_InitParam.WeldingScannerListNo);

                // Jump delay and jump speed are set once before the field moves are queued, so
                // they apply to every jump in the list.
                _Scanner.SetScannerDelay(_SystemParameter.ScoutJumpDelay, 0, 0);
                _Scanner.SetJumpSpeed(_SystemParameter.FieldScanJumpSpeed);
                foreach (int ScoutNo in _ScoutNoList)
                {
                    if (_CamConfig.ChildImage.ChildBufRowCols[ScoutNo].Enabled)
                    {
                        double x = _CamConfig.ChildImage.ChildBufRowCols[ScoutNo].MotorPos.X + _CamConfig.ChildImage.ChildBufRowCols[ScoutNo].MotorPosOffset.X;
                        double y = _CamConfig.ChildImage.ChildBufRowCols[ScoutNo].MotorPos.Y + _CamConfig.ChildImage.ChildBufRowCols[ScoutNo].MotorPosOffset.Y;
                        Log.I($"Move No.{ScoutNo + 1} Field Scan Pos(X,Y:{x},{y})", nameof(UploadScannerList));

                        // For each enabled field in scan order it queues a jump, a short wait, a
                        // pin pulse of high then low, and a wait of CameraExposureDelay minus one,
                        // so the pulse and exposure wait add up to about one exposure delay per
                        // field.
                        _Scanner.JumpAbs(x, y, eFunctionType.eList);
                        _Scanner.LongDelay(1);
                        _Scanner.SetLaserPinOutList(1);
                        _Scanner.LongDelay(1);
                        _Scanner.SetLaserPinOutList(0);
                        _Scanner.LongDelay(_SystemParameter.CameraExposureDelay - 1u);
                    }
                }
                _Scanner.SetEndList();
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Pairs each child buffer with its list index and orders by PosIdx; OrderBy is stable, so
        /// equal PosIdx values keep list order. For example, PosIdx values 2, 0, 1 give the scan
        /// order 1, 2, 0.
        /// </summary>
        private List<int> GenerateSortedScoutNoList(List<ChildBufRowCol> childBufRowCols)
        {
            var pairs = childBufRowCols
                            .Select((childBufRowCol, index) => new { ScoutNo = index, childBufRowCol.PosIdx })  // ScoutNo와 PosIdx 쌍 생성
                            .ToList();

            var sortedPairs = pairs.OrderBy(item => item.PosIdx).ToList();

            List<int> sortedScoutNoList = sortedPairs.Select(item => item.ScoutNo).ToList();

            return sortedScoutNoList;
        }

        /// <summary>
        /// Numbers a rows by cols grid in serpentine order and returns the border cells clockwise
        /// from the top-left. For 3 by 3 the grid is 0 1 2 / 5 4 3 / 6 7 8, and the result is
        /// 0,1,2,3,8,7,6,5.
        /// </summary>
        private List<int> GetOuterClockwiseIndices(int rows, int cols)
        {
            List<int> indices = new List<int>();

            // 2D 배열로 인덱스 생성 (0부터 n-1까지)
            int[,] matrix = new int[rows, cols];
            int counter = 0;

            // Even rows count left to right and odd rows right to left, so neighbouring numbers
            // are always adjacent cells.
            for (int i = 0; i < rows; i++)
            {
                if (i % 2 == 0)
                {
                    // 짝수 행은 왼쪽에서 오른쪽으로
                    for (int j = 0; j < cols; j++)
                    {
                        matrix[i, j] = counter++;
                    }
                }
                else
                {
                    // 홀수 행은 오른쪽에서 왼쪽으로
                    for (int j = cols - 1; j >= 0; j--)
                    {
                        matrix[i, j] = counter++;
                    }
                }
            }

            // 첫 번째 행 순회
            for (int i = 0; i < cols; i++)
            {
                indices.Add(matrix[0, i]); // 첫 번째 행
            }

            // 오른쪽 열 순회 (첫 번째 행 제외)
            for (int i = 1; i < rows; i++)
            {
                // Starting at row 1 keeps the top-right corner from being added twice.
                indices.Add(matrix[i, cols - 1]);
            }

            // 마지막 행 순회 (오른쪽 끝열 제외)
            if (rows > 1)
            {
                // Starting at cols minus 2 skips the bottom-right corner, which the right column
                // already added; the rows greater than 1 guard stops a single row from being added
                // twice.
                for (int i = cols - 2; i >= 0; i--)
                {
                    indices.Add(matrix[rows - 1, i]);
                }
            }

            // 왼쪽 열 순회 (첫 번째 행과 마지막 행 제외)
            if (cols > 1)
            {
                // Stops before row 0, so both left corners are left out; with one column the guard
                // skips it, because the right column loop already covered that column.
                for (int i = rows - 2; i > 0; i--)
                {
                    indices.Add(matrix[i, 0]);
                }
            }

            return indices;
        }

        /// <summary>
        /// Capture has to be running before the list executes so that the pin pulses fall while the
        /// camera is flying; any non-zero error code from the agent fails the step with null.
        /// </summary>
        private SequenceActionResult ExecuteScannerList(SequenceContext context, string id, SequenceActionResult param)
        {

            _StopWatchFlyScout = new Stopwatch();
            _StopWatchFlyScout.Start();

            // _StopWatchFlyScout starts here and is stopped in SaveImageFile, so its time covers
            // starting the capture, running the list and stopping the capture.
            int errorCode = _CameraAgent.StartFlying(_InitParam.ScoutSeqParams.FovInfo);
            if (errorCode != 0)
            {
                Log.E($"CaemraAgent StartFlying Error", nameof(ExecuteScannerList));
                return null;
            }
            Log.I($"Start FlyingVision", nameof(ExecuteScannerList));

            _StopWatchExecute = new Stopwatch();
            _StopWatchExecute.Start();

            _Scanner.ExecuteList(_InitParam.WeldingScannerListNo);
            // Blocks until the list finishes or WeldLinesTaskTimeOut runs out. On a timeout,
            // capture is stopped and the step fails without saving the image.
            if (_Scanner.WaitForListTaskCompleted(_SystemParameter.WeldLinesTaskTimeOut) != 0)
            {
                _CameraAgent.StopFlying();
                Log.E($"Scanner list did not complete within timeout", nameof(ExecuteScannerList));
                return null;
            }

            _StopWatchExecute.Stop();
            Log.D($"[SeqFlyingVisionScout] Execute List Complete Time : {_StopWatchExecute.ElapsedMilliseconds}", nameof(ExecuteScannerList));


            // Only stopping the capture after the list finishes lets every queued pulse land
            // inside the capture.
            errorCode = _CameraAgent.StopFlying();
            if (errorCode != 0)
            {
                Log.E($"CaemraAgent StopFlying Error", nameof(ExecuteScannerList));
                return null;
            }
            Log.I($"Stop FlyingVision", nameof(ExecuteScannerList));

            return SequenceAction.Ok();

        }

        /// <summary>
        /// Publishes the captured image, returns the scanner to the origin in every mode, and
        /// writes a file only when IsRealTimeScout is false.
        /// </summary>
        private SequenceActionResult SaveImageFile(SequenceContext context, string id, SequenceActionResult param)
        {
            _FlyingImage = (MIL_ID)_CameraAgent.GetParentImage();
            Status.GetProcessingWeldingData().ScannerFiledImage = _FlyingImage;
            _StopWatchFlyScout.Stop();
            Log.D($"[SeqFlyingVisionScout] Scout Complete Time : {_StopWatchFlyScout.ElapsedMilliseconds}", nameof(SaveImageFile));

            // The origin jump runs before the real-time check, so the scanner is parked even when
            // no file is written.
            _Scanner.JumpAbs(0, 0, eFunctionType.eStandAlone);
            Log.I($"Complete Scanner mover Origin", nameof(SaveImageFile));

            if (_InitParam.IsRealTimeScout)
            {
                Log.I($"When Real Time Scout Seq is running, Pass Save Image File", nameof(SaveImageFile));
            }
            else
            {
                Log.I($"Start to store completed field scan image", nameof(SaveImageFile));
                // Builds DATA_PATH, then _vision, FieldScanImage, a folder named Year_Month_Day
                // with no zero padding, and a file name ending in the time as HHmmss.
                string fieldScanImageFile = System.IO.Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"),
                    "_vision", "FieldScanImage",
                    $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}\\ManualFlyingVisionScout_{DateTime.Now.ToString("HHmmss")}.PNG");
                _SystemParameter.ScannerFieldImageFile = fieldScanImageFile;

                WeldingCommon.Utils.ImageUtil.SaveFieldScanImageJPG(_FlyingImage, _SystemParameter.ScannerFieldImageFile, 10);
                // Saving the settings keeps the new image path in SystemParameterTELVINIX for later
                // reads.
                context.Settings.Save("SystemParameterTELVINIX", _SystemParameter, "SeqFlyingVisionScout");
                Log.I($"[SeqFlyingVisionScout] Complete Save ImageFile", nameof(SaveImageFile));
            }
            return SequenceAction.Ok();
        }


        /// <summary>
        /// Reached only on the main path after the image step returns Ok, so a true result means
        /// the scan and capture steps all completed.
        /// </summary>
        private SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
        {
            context.PutValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, true);
            return SequenceAction.Ok();
        }

        private SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D("ScoutFlyingVision Sequence WriteCompletionPLCBit", nameof(WriteCompletionPLCBit));
            return SequenceAction.Ok();
        }
        /// <summary>
        /// Runs on both paths: after SaveResultData stores true, or straight after a failed
        /// CheckInitCondition that stored false.
        /// </summary>
        private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {

            RestoreDeviceStatus();
            Log.I($"ScoutFlyingVision Complete", nameof(Complete));
            bool result;
            // The result is whatever earlier steps stored under KEY_SEQUENCE_RESULT, and a false
            // value raises the failure alarm below.
            context.TryGetValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, out result);
            var OutParam = new SeqScoutFlyingVision_OutParam() { Success = result };

            if (!result)
            {
                AlarmManager.Alarm(201100);
            }

            Log.D("ScoutFlyingVision Sequence Complete", nameof(Complete));

            return SequenceAction.Ok(OutParam);
        }
        private bool RestoreDeviceStatus()
        {
            return true;
        }
        /// <summary>
        /// The keys carry the sequence name, which sets them apart from other sequences' keys with
        /// the same base name in the shared context.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_SeqScoutFlyingVision";
            public const string KEY_SEQUENCE_START_TIME = "KEY_SEQUENCE_START_TIME_SeqScoutFlyingVision";

        }

        /// <summary>
        /// The stop and force-error handlers only log, so no device state is restored on those
        /// paths.
        /// </summary>
        private void OnForceError(SequenceContext arg1, string arg2)
        {
            Log.I("SequenceAction Ok : OnForceError", nameof(OnForceError));
        }

        private void OnStopped(SequenceContext obj)
        {
            Log.I("SequenceAction Ok : OnStopped", nameof(OnStopped));
        }
        #endregion Private Methods
    }

    /// <summary>
    /// Input read by Sequence_Enter from the incoming result's Param; IsRealTimeScout skips both
    /// the pre-positioning jump and the image file save.
    /// </summary>
    public class SeqScoutFlyingVision_InitParam : InitParam
    {
        public bool IsRealTimeScout { get; set; }
        public ScoutSeqParams ScoutSeqParams { get; set; }
        public eListNo WeldingScannerListNo { get; set; }

        /// <summary>
        /// A value of 0 makes UploadScannerList rebuild the scanner list, and any other value
        /// reuses the list already stored.
        /// </summary>
        public int SequenceAutoRunCount { get; set; }
    }

    public class SeqScoutFlyingVision_OutParam : OutParam
    {
    }
}
