/*
 * Runs a teaching weld: the scanner welds the chosen canvas objects once, with optional gas blow
 * and optional StreamLBAD signalling around the weld. Builder chains the steps in a fixed order.
 * Sequence_Enter resolves the devices and the object list, and CheckInitCondition selects
 * correction table 2. The upload subsequence loads the objects into scanner list 2, and
 * ExecuteWeldLines runs that list and then restores table 1. State passes between steps through
 * instance fields set at entry and through two context keys; only SaveResultData stores a true
 * result, which Complete reports and raises an alarm for otherwise. A failed start condition jumps
 * straight to Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using WeldingCommon.Settings;
using WeldingCommon.Alarm;

using CoreUnit.Scanner.UserControl.ScannerCanvas;
using CoreUnit.Control.UserControl.Canvas;

using AuroraLaserScanner;
using AuroraLBAD.Services;
using AuroraIO;

using Aurora.Api;


using System.Diagnostics;
using System.IO;
using System.Threading;

using static AuroraLBAD.Services.LBADDataService.s_JOB_INSPECT_RESULT;

using WeldingCommon.Utils;

namespace WeldingCommon.Sequences
{
    /// <summary>
    /// UploadWeldingList 시퀀스용 init param 정의
    /// </summary>    
    public class SeqUploadWeldingList_InitParam : InitParam
    {
        /// <summary>
        /// Copied from SeqTeachingRun_InitParam.NeedSetLaserTiming by
        /// SetUploadWeldingList_SeqParams; the teaching run never sets it itself.
        /// </summary>
        public bool NeedSetLaserTiming { get; set; }               // SetLaserTiming 필요할때만 true로 설정하기, true로 할 시 레이저 틀어짐 추가적인 캘리브레이션 필요
        /// <summary>
        /// The teaching run always sets this to true.
        /// </summary>
        public bool IncludeListStartEnd { get; set; }              // List Enable/Disable     
        public double CellMeasureCenterOffsetX { get; set; }       // _CellMeasureCenterOffset.x
        public double CellMeasureCenterOffsetY { get; set; }       // _CellMeasureCenterOffset.y
        /// <summary>
        /// The list is handed over by reference from SeqTeachingRun, so it is the same list object
        /// the canvas or the caller owns.
        /// </summary>
        public List<IDrawObject> SelectedDrawObjectList { get; set; }
        /// <summary>
        /// Must match the list the caller later executes; the teaching run passes eListNo._List2
        /// here and runs that same list.
        /// </summary>
        public eListNo WeldingScannerListNo { get; set; }              // Welding Teaching Run

    }

    /// <summary>
    /// UploadWeldingList 시퀀스 out param 정의
    /// </summary>
    public class SeqUploadWeldingList_OutParam : OutParam
    {
        public double SettingPower { get; set; }          // Welding Power
        public double SettingVelocity { get; set; }       // Welding Speed

        /// <summary>
        /// Resets the base result as well as both settings, so a reused out param holds no values
        /// from an earlier run.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            SettingPower = 0;
            SettingVelocity = 0;
        }
    }

    /// <summary>
    /// Holds the objects, list number and devices resolved in Sequence_Enter in fields, so every
    /// later step relies on that step having run first.
    /// </summary>
    public class SeqTeachingRun
    {
        private static readonly Logger Log = new Logger(nameof(SeqTeachingRun));
        /// <summary>
        /// Each key ends with the class name, so its values stay apart from those of other
        /// sequences that use the same context.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_RESULT             = $"KEY_SEQUENCE_RESULT_{nameof(SeqTeachingRun)}";
            public const string KEY_SEQUENCE_START_TIME         = $"KEY_SEQUENCE_START_TIME_{nameof(SeqTeachingRun)}";
        }


        #region Seq Name
        private const string SEQ_ENTER = "[SeqTeachingRun] SEQ_ENTER";

        private const string SEQ_CHECK_INIT_CONDITION = "[SeqTeachingRun] Check Init Condition";

        private const string SEQ_SET_PARAMS_UPLOAD_WELDING_LIST_SEQ     = "[SeqTeachingRun] Set Sequence Param (UploadWeldingList Seq)";
        private const string SEQ_DO_ID_UPLOAD_WELDING_LIST_SEQ          = "[SeqTeachingRun] Process (UploadWeldingList Seq)";
        private const string SEQ_GET_RESULT_UPLOAD_WELDING_LIST_SEQ     = "[SeqTeachingRun] Get Sequence Result (UploadWeldingList Seq)";

        private const string SEQ_SET_BLOW_ON                = "[SeqTeachingRun] Set Blow On";
        
        private const string SEQ_STREAM_LBAD_BEFORE_WELDLINES = "[SeqTeachingRun] StreamLBAD Before Weldlines";

        private const string SEQ_EXECUTE_WELDLINES = "[SeqTeachingRun] Execute WeldLines";

        private const string SEQ_SET_BLOW_OFF = "[SeqTeachingRun] Set Blow Off";

        private const string SEQ_STREAM_LBAD_AFTER_WELDLINES = "[SeqTeachingRun] StreamLBAD After Weldlines";

        private const string SEQ_SAVE_RESULT_DATA = "[SeqTeachingRun] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT       = "[SeqTeachingRun] Write Completion PLC Bit";
        private const string SEQ_COMPLETE                       = "[SeqTeachingRun] SEQ_COMPLETE";

        #endregion

        /// <summary>
        /// Set in Sequence_Enter from the action param and read by nearly every later step; it is
        /// null until then.
        /// </summary>
        private SeqTeachingRun_InitParam _InitParam;
        private Scanner _Scanner = null;
        private AuroraOCT.OCT _OCT;
        private IODevice _IO = null;
        /// <summary>
        /// Only fetched when UseStream is true; it stays null otherwise, so every use is guarded by
        /// UseStream.
        /// </summary>
        private StreamLBADClient _StreamLBADClient = null;  // StreamLBAD Device
        private SystemParameter _SystemParameter;

        private ScannerCanvasUserCtrl _ScannerCanvasUserCtrl;
        private eListNo _WeldingScannerListNo;
        private List<IDrawObject> _SelectedObjectList;
        /// <summary>
        /// Static, so all instances share it; it is overwritten by each timing measurement and is
        /// only used for logging.
        /// </summary>
        private static TimeSpan _WeldingSpanTime;

        public SequenceBuilder Builder()
        {
            // Each call creates a new builder, so each built sequence gets its own step graph
            // while the steps still share this instance's fields.
            var builder = new SequenceBuilder(1000, useProfiler: true, logLevel: LogLevel.Verbose);

            builder.AddAction(SEQ_ENTER, Sequence_Enter);

            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);

            builder.AddAction(SEQ_SET_PARAMS_UPLOAD_WELDING_LIST_SEQ, SetUploadWeldingList_SeqParams);
            builder.AddSubsequence(SEQ_DO_ID_UPLOAD_WELDING_LIST_SEQ, CommonSequenceManager.GetSeqBuilder_SeqUploadWeldingList());
            builder.AddAction(SEQ_GET_RESULT_UPLOAD_WELDING_LIST_SEQ, GetUploadWeldingList_SeqResult);

            builder.AddAction(SEQ_SET_BLOW_ON, SetBlowOn);

            builder.AddAction(SEQ_STREAM_LBAD_BEFORE_WELDLINES, StreamLBADBeforeWeldlines);

            builder.AddAction(SEQ_EXECUTE_WELDLINES, ExecuteWeldLines);

            builder.AddAction(SEQ_SET_BLOW_OFF, SetBlowOff);

            builder.AddAction(SEQ_STREAM_LBAD_AFTER_WELDLINES, StreamLBADAfterWeldlines);

            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // Main path: the success branch of the start check runs the upload, blow, stream, weld
            // and save steps in this order and ends at Complete.
            builder.Flows(new[] {
            builder.Init > builder[SEQ_ENTER] > builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_SET_PARAMS_UPLOAD_WELDING_LIST_SEQ] > builder[SEQ_DO_ID_UPLOAD_WELDING_LIST_SEQ]  > builder[SEQ_GET_RESULT_UPLOAD_WELDING_LIST_SEQ] >
            builder[SEQ_SET_BLOW_ON] >
            builder[SEQ_STREAM_LBAD_BEFORE_WELDLINES] > builder[SEQ_EXECUTE_WELDLINES] >
            builder[SEQ_SET_BLOW_OFF] >
            builder[SEQ_STREAM_LBAD_AFTER_WELDLINES] >
            builder[SEQ_SAVE_RESULT_DATA] > builder[SEQ_WRITE_COMPLETION_PLC_BIT] >
            builder[SEQ_COMPLETE]
        });

            // Failure branch of the start check, which skips every welding step. This is also the
            // only flow that links Complete to Final, so both paths end here.
            builder.Flows(new[] {
            builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_COMPLETE] > builder.Final
        });

            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);
            return builder;
        }

        /*
         * 사용되는 하드웨어(Scanner, OCT, IO, StreamLBAD) 초기화
         * */
        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I($"{nameof(SeqTeachingRun)} Start");

            // Precondition: param.Param must be a SeqTeachingRun_InitParam. Any other type gives
            // null here, and InitDev then throws when it reads UseStream.
            _InitParam = param.Param as SeqTeachingRun_InitParam;

            // Settings
            _SystemParameter = context.GetSetting<SystemParameter>("SystemParameterTELVINIX");

            // Device 초기화
            InitDev(context);

            if (CheckDeviceReady(context) == false)
            {
                AlarmManager.Alarm(202001, true, true);
                Log.E("The devices are not active.");
                // Entry fails with alarm 202001 when the scanner, the IO board or a required
                // stream client is not ready.
                return null;
            }

            if(InitSequenceVariable(context) == false)
            {
                AlarmManager.Alarm(202002, true, true);
                return null;
            }

            return SequenceAction.Ok();
        }

        private bool InitSequenceVariable(SequenceContext context)
        {
            var mainPage = CommonHelper.GetMainPage();
            _ScannerCanvasUserCtrl = mainPage.ScannerCanvasCtrlTeaching;
            // Fixed list number. It is passed to the upload subsequence and executed in
            // ExecuteWeldLines, so both steps work on the same scanner list.
            _WeldingScannerListNo = eListNo._List2;

            // With select-all, every object in the active layer is welded. Otherwise only the
            // canvas selection is used, and an empty selection is passed on as is. The list is
            // referenced, not copied, so later canvas edits show through.
            // Screens that weld their own objects (laser-on dot, calibration crosses) hand them
            // in as external objects; those are welded instead of the canvas objects.
            if (_InitParam.IsUseExternalObjects)
            {
                _SelectedObjectList = _InitParam.ExternalObjects;
            }
            else if (_InitParam.IsObjectSelectAll)
            {
                _SelectedObjectList = _ScannerCanvasUserCtrl.Model.ActiveLayer.Objects;
            }
            else
            {
                _SelectedObjectList = _ScannerCanvasUserCtrl.Canvas.Model.SelectedObjects;
            }

            return true;
        }

        /*
        * hw setting 값을 sequence 내에서 초기 상태로 설정
        * */
        private void InitDev(SequenceContext context)
        {
            // The OCT is resolved here too, although CheckDeviceReady does not check it.
            _Scanner = context.GetLaserScanner();
            _OCT = context.GetOCT();
            _IO = context.GetIOUnit();

            if (_InitParam.UseStream)
            {
                _StreamLBADClient = context.GetLBADClient();
            }
        }

        /*
        * hw setting 값을 sequence 내에서 초기 설정한 상태와 실제 연결된 상태가 동일한가 체크
        * */
        private bool CheckDeviceReady(SequenceContext context)
        {
            // device의 이름 받아오기
            var deviceNames = new List<string>() { "Scanner", "IO_Board" };

            var rst = true;

            // use option: the stream client is a service (context.Services), not a device, so
            // its readiness is that InitDev found it there.
            if (_InitParam.UseStream)
            {
                // When streaming is off, this check is skipped and the stream client stays null.
                rst &= _StreamLBADClient != null;
            }

            // 모든 hw가 초기 설정 상태와 실제 hw가 연결되어 있는지를 판단
            foreach (var deviceName in deviceNames)
            {
                // A device name missing from context.Devices is not treated as inactive here; the
                // indexer decides what happens.
                if (!context.Devices[deviceName].IsActivated)
                {
                    // Every device is still visited after a failure, so the result is the AND of
                    // all checks; for example, an active scanner with an inactive IO board gives
                    // false.
                    rst &= false;
                }
            }
            return rst;
        }


        /// <summary>
        /// Both checks must pass. InitializeDeviceStatus runs only when the interlock check passes,
        /// so the correction table changes only after that check.
        /// </summary>
        private bool CheckCondition()
        {
            if (CheckCondition_Interlock())
            {
                if (InitializeDeviceStatus())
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
        private bool InitializeDeviceStatus()
        {
            // 일단은 레이져 좌표계 선택하는 parameter 전용으로만 사용하고 시퀀스 끝까지 해당 조건 유지되도록 변경
            _Scanner.SelectCorrectionTable(2);

            if (_InitParam.UseStream)
            {
                if (!InitializeStream())
                {
                    Log.E($"Fail Initialize Stream");
                    return false;
                }
            }

            return true;
        }

        

        /// <summary>
        /// [CheckInitCondition]
        /// 시작 조건 확인 후 실패 시 Complete로 이동
        /// </summary>
        private string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            // Returns the name of the next step. A failed check stores a false result and jumps to
            // Complete, which raises alarm 202000 in addition to 202003.
            if (!CheckCondition())
            {
                AlarmManager.Alarm(202003, true, true);
                Log.E($"Condition is not in state to start sequence.");
                context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, false);
                return SEQ_COMPLETE;
            }
            else
            {
                // The start time is kept in the context under this sequence's key, not in a field.
                var startTime = DateTime.Now;
                context.PutValue(ContextKey.KEY_SEQUENCE_START_TIME, startTime);
                Log.D($"TeachingRun Sequence CheckInitCondition");

                return SEQ_SET_PARAMS_UPLOAD_WELDING_LIST_SEQ;
            }
        }

        /// <summary>
        /// [InitializeStream]
        /// </summary>
        /// <returns></returns>
        private bool InitializeStream()
        {
            return true;
        }

        private SequenceActionResult SetUploadWeldingList_SeqParams(SequenceContext context, string id, SequenceActionResult param)
        {
            // The upload subsequence gets the resolved object list and list number. Its offsets
            // are zero and list start/end markers are always included.
            var initParam = new SeqUploadWeldingList_InitParam()
            {
                NeedSetLaserTiming = _InitParam.NeedSetLaserTiming,
                IncludeListStartEnd = true,
                CellMeasureCenterOffsetX = 0f,
                CellMeasureCenterOffsetY = 0f,
                SelectedDrawObjectList = _SelectedObjectList,
                WeldingScannerListNo = _WeldingScannerListNo
            };

            // The init param goes out as the Ok payload of this step, just ahead of the upload
            // subsequence in the flow.
            return SequenceAction.Ok(initParam);
        }

        /// <summary>
        /// [GetUploadWeldingList_SeqResult]
        /// Upload List Sequence를 불러와서 실행 후 Result 값 반환해서 Ok 리턴
        /// </summary>
        private SequenceActionResult GetUploadWeldingList_SeqResult(SequenceContext context, string id, SequenceActionResult param)
        {
            // Reads the subsequence's out param from the incoming payload; if that payload is not
            // a SeqUploadWeldingList_OutParam, the Success read throws.
            var outParam = param.Param as SeqUploadWeldingList_OutParam;
            if (!outParam.Success)
            {
                // A failed upload ends this step with null instead of an Ok result, so blow and
                // welding are not reached from here.
                return null;
            }
            return SequenceAction.Ok();
        }

        /// <summary>
        /// [SetBlowOn]
        /// Teaching (용접이력측정)일때는 Blow(Maching 위치에 가스 투입)
        /// Blow On
        /// Bit 켠 다음 IntervalTimeBlowOn 만큼 대기
        /// </summary>
        /// <returns></returns>
        private SequenceActionResult SetBlowOn(SequenceContext context, string id, SequenceActionResult param)
        {
            // With blow disabled, this step and SetBlowOff do nothing and add no delay.
            if (!_InitParam.UseBlow)
            {
                return SequenceAction.Ok();
            }

            var intervalTime = _InitParam.IntervalTimeBlowOn;

            // Both gas outputs are switched on before the wait, so gas flows for the whole
            // IntervalTimeBlowOn delay before welding starts.
            _IO._iOUnit.WriteDoBit(Convert.ToInt32(AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin36), true);
            _IO._iOUnit.WriteDoBit(Convert.ToInt32(AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin35), true);

            // IntervalTimeBlowOn is in milliseconds and blocks the sequence thread; for example,
            // 300 delays the stream and weld steps by 300 ms.
            Thread.Sleep(intervalTime);
            Log.D($"[TeachingRun] Blow ON Complete");

            return SequenceAction.Ok();
        }

        /// <summary>
        /// [SetBlowOff]
        /// Blow Off
        /// IntervalTimeBlowOff 만큼 대기한 다음 Bit 끔
        /// </summary>
        /// <returns></returns>

        private SequenceActionResult SetBlowOff(SequenceContext context, string id, SequenceActionResult param)
        {
            if (!_InitParam.UseBlow)
            {
                return SequenceAction.Ok();
            }

            var intervalTime = _InitParam.IntervalTimeBlowOff;
            // Gas keeps flowing for this wait after welding; for example, IntervalTimeBlowOff 500
            // keeps both outputs on 500 ms longer before they are cleared.
            Thread.Sleep(intervalTime);

            ClearBlowBits();
            Log.D($"[TeachingRun] Blow OFF Complete");

            return SequenceAction.Ok();
        }

        /// <summary>
        /// [StreamLBADBeforeWeldlines]
        /// LBAD 서버로 Lot ID, Cell ID 전송
        /// Stream 서버에 Weld Trigger Signal 보냄
        /// </summary>
        /// <returns></returns>
        private SequenceActionResult StreamLBADBeforeWeldlines(SequenceContext context, string id, SequenceActionResult param)
        {
            // When stream is off, the LBAD handshake is skipped and welding starts right after
            // blow on.
            if (!_InitParam.UseStream)
            {
                return SequenceAction.Ok();
            }

            // 2. LBAD Ready 상태 확인
            if (!_StreamLBADClient.CheckReadyStatus())
            {
                // Gas was already switched on by SetBlowOn, so every failure in this handshake
                // clears it before returning null.
                ClearBlowBits();
                return null;
            }

            // 3. Welding 작업을 위한 CELL_ID 전송
            if (!_StreamLBADClient.SendCellID(1))
            {
                ClearBlowBits();
                return null;
            }

            // 4. Welding 작업을 위한 LOT_ID 전송
            if (!_StreamLBADClient.SendLotID(2))
            {
                ClearBlowBits();
                return null;
            }

            // 5. Welding Trigger Signal(On)
            if (!_StreamLBADClient.SetWeldTriggerOn())
            {
                ClearBlowBits();
                return null;
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Turns both gas outputs off when Blow is in use.
        /// </summary>
        private void ClearBlowBits()
        {
            // Does nothing when blow is disabled, so any failure path can call it without checking
            // UseBlow.
            if (!_InitParam.UseBlow)
            {
                return;
            }

            _IO._iOUnit.WriteDoBit(Convert.ToInt32(AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin36), false);
            _IO._iOUnit.WriteDoBit(Convert.ToInt32(AuroraIO.Vendor.PAIX.PAIXIO.ePDOAddress.GasPin35), false);
        }

        /// <summary>
        /// Runs after SetBlowOff, so a failure here leaves no gas output to clear.
        /// </summary>
        private SequenceActionResult StreamLBADAfterWeldlines(SequenceContext context, string id, SequenceActionResult param)
        {
            if (!_InitParam.UseStream)
            {
                return SequenceAction.Ok();
            }

            // 11. Welding Trigger Signal(Off)
            if (!_StreamLBADClient.SendWeldingStop())
            {
                return null;
            }

            // 12. 판정완료 상태 확인
            var stat = _StreamLBADClient.CheckJudgeComplete();
            // Only FATAL fails the step; every other judge flag lets the sequence go on to save
            // the result.
            if (stat == StreamLBADClient.eJudgeFlag.FATAL) // FATAL : Device 상태 문제
            {
                return null;
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// [ExecuteWeldLines, 용접 Procedure]
        /// Welding Process 시작 (Scanner List 실행) 후 완료 대기
        /// Stream 사용 시 Welding Stop 전송
        /// Scanner 원점 이동 후 기본 Correction Table로 변경
        /// </summary>
        private SequenceActionResult ExecuteWeldLines(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D($"[TeachingRun] Welding Start");
            var startTime = DateTime.Now;
            // Runs the list that the upload subsequence filled, under correction table 2 selected
            // in InitializeDeviceStatus.
            _Scanner.ExecuteList(_WeldingScannerListNo);
            // The blocking wait is bounded by WeldLinesTaskTimeOut from the system parameters; the
            // measured span below covers both list execution and this wait. On a timeout the list
            // is stopped and the step fails.
            if (_Scanner.WaitForListTaskCompleted(_SystemParameter.WeldLinesTaskTimeOut, null) != 0)
            {
                // On timeout, the list is stopped and gas is cleared before the step fails; table
                // 1 is not reselected on this path.
                _Scanner.StopExecution();
                ClearBlowBits();
                Log.E($"[TeachingRun] Scanner list did not complete within timeout");
                return null;
            }
            // This span covers both list execution and the wait, measured with the wall clock.
            _WeldingSpanTime = DateTime.Now.Subtract(startTime);
            Log.D($"[TeachingRun] Welding Complete Time : {_WeldingSpanTime.TotalMilliseconds}");

            var executeListTime = _Scanner.GetTime();
            // GetTime is scaled by 1000 for a msec log, so the value it returns is read as
            // seconds; 0.25 logs as 250 msec.
            Log.I($"[TeachingRun] ExecuteList Time : {executeListTime * 1000} msec");

            if (_InitParam.UseStream)
            {
                // Welding Trigger Signal(Off)
                if (!_StreamLBADClient.SendWeldingStop())
                {
                    ClearBlowBits();
                    return null;
                }
            }

            startTime = DateTime.Now;
            _WeldingSpanTime = DateTime.Now.Subtract(startTime);
            Log.D($"[TeachingRun] SaveScannerRecordFileForamt Time : {_WeldingSpanTime.TotalMilliseconds}");

            // 마지막에 모델 디폴트 저장된 정정으로 바꿔주기
            startTime = DateTime.Now;
            // Moves the scanner back to the origin before it switches to correction table 1, the
            // table used outside the teaching run.
            _Scanner.JumpAbs(0, 0);
            _Scanner.SelectCorrectionTable(1);
            _WeldingSpanTime = DateTime.Now.Subtract(startTime);
            Log.D($"[TeachingRun] Change SelectCorrectionTable Time : {_WeldingSpanTime.TotalMilliseconds}");


            return SequenceAction.Ok();
        }

        /// <summary>
        /// [SaveScannerRecordFileForamt]
        /// 측정 Record를 저장
        /// </summary>
        private void SaveScannerRecordFileForamt()
        {
            // Saves the scanner record under the label "Normal".
            _Scanner.SaveRecord("Normal");
        }

        /// <summary>
        /// [SaveOCTFileFormat]
        /// 좌표/OCT 측정 파일 저장 후 압축
        /// </summary>
        private void SaveOCTFileFormat()
        {
            // 좌표/OCT 측정 파일 저장하는 코드
            var dataPath = System.Configuration.ConfigurationManager.AppSettings.Get("DATA_PATH");
            // Coordinate and Metadata folders sit under DATA_PATH/_device/_scanner/Record and are
            // created if they are missing, before any file is written.
            var recordFolderPath = Path.Combine(dataPath, "_device", "_scanner", "Record");
            var coordinateFormatPath = recordFolderPath + string.Format(@"\Coordinate");
            var octMetaFormatPath = recordFolderPath + string.Format(@"\Metadata");
            if (!System.IO.Directory.Exists(coordinateFormatPath))
            {
                System.IO.Directory.CreateDirectory(coordinateFormatPath);
            }
            if (!System.IO.Directory.Exists(octMetaFormatPath))
            {
                System.IO.Directory.CreateDirectory(octMetaFormatPath);
            }

            var _layerNames = new List<string>(_SelectedObjectList.Count);
            var _moduleNames = new List<string>(_SelectedObjectList.Count);
            var _moduleNumbers = new List<int>(_SelectedObjectList.Count);

            int weldLine = 0;
            // Dot objects get module number 0; every other object gets the next weld-line number.
            // For types [Dot, A, Dot, B], the module numbers are [0,1,0,2], weldLine is 2, and the
            // layer names are Dot1, A2, Dot3, B4.
            for (int i = 0; i < _SelectedObjectList.Count; i++)
            {
                if (_SelectedObjectList.ElementAt(i).Type == "Dot")
                {
                    _moduleNumbers.Add(0);
                }
                else
                {
                    _moduleNumbers.Add(++weldLine);
                }

                _layerNames.Add(_SelectedObjectList.ElementAt(i).Type + (i + 1).ToString());
                _moduleNames.Add(_SelectedObjectList.ElementAt(i).Type);
            }
            // The scanner coordinate record and the OCT metadata get the same module numbers, so
            // entries in the two files line up object by object.
            _Scanner.SaveRecord("CoordinateFile", clearFiledData: true, moduleNumbers: _moduleNumbers, weldLine: weldLine);

            _OCT.SaveMetaData(_layerNames, _moduleNames, _moduleNumbers);

            // The newest file in each folder is taken as the one just written, and that pair is
            // zipped together.
            var coordinateFilePath = _Scanner.GetLatestFile(coordinateFormatPath);
            var octPath = _Scanner.GetLatestFile(octMetaFormatPath);
            _Scanner.SaveRecordZip(coordinateFilePath, octPath);

            _layerNames.Clear();
            _moduleNames.Clear();
            _moduleNumbers.Clear();
        }

        /// <summary>
        /// [SaveResultData]
        /// </summary>
        /// <returns></returns>
        private SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
        {
            // The only place a true result is stored; reaching Complete by any other path leaves
            // the result false.
            context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, true);
            return SequenceAction.Ok();
        }

        private SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D($"TeachingRun Sequence {nameof(WriteCompletionPLCBit)}");

            return SequenceAction.Ok();
        }

        /// <summary>
        /// [SeqCompleted]
        /// Progress 끝남
        /// </summary>
        private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // Complete runs on both the success path and the failed-start path, so it must not
            // assume that welding took place.
            RestoreDeviceStatus();
            Log.I($"TeachingRun {nameof(Complete)}");

            var bResult = false;
            // The result key read here was stored either by SaveResultData or by a failed
            // CheckInitCondition.
            context.TryGetValue(ContextKey.KEY_SEQUENCE_RESULT, out bResult);
            var outParam = new SeqTeachingRun_OutParam() { Success = bResult };

            // Alarm 202000 marks a failed run, but the step itself still returns Ok with Success
            // false, so the caller reads the outcome from the out param.
            if(bResult == false)
            {
                AlarmManager.Alarm(202000, true, true);
            }

            Log.D($"TeachingRun Sequence {nameof(Complete)}");
            return SequenceAction.Ok(outParam);
        }

        /// <summary>
        /// [RestoreDeviceStatus]
        /// </summary>
        private bool RestoreDeviceStatus()
        {
            return true;
        }


        private void OnForceError(SequenceContext arg1, string arg2)
        {
            // On a forced error the list is stopped, DA channels 1 and 2 are written to 0, and the
            // scanner returns to the origin; the gas outputs are not touched here.
            _Scanner.StopExecution();
            _Scanner.WriteDA(1, 0);
            _Scanner.WriteDA(2, 0);
            _Scanner.JumpAbs(0, 0);
            Log.I($"SequenceAction Ok : OnForceError");
        }


        private void OnStopped(SequenceContext obj)
        {
            // Same scanner shutdown as OnForceError, used when the sequence is stopped.
            _Scanner.StopExecution();
            _Scanner.WriteDA(1, 0);
            _Scanner.WriteDA(2, 0);
            _Scanner.JumpAbs(0, 0);
            Log.I($"SequenceAction Ok : OnStopped");
        }


    }

    /// <summary>
    /// TeachingRun 시퀀스용 init param 정의
    /// </summary>    
    public class SeqTeachingRun_InitParam : InitParam
    {
        /// <summary>
        /// Takes precedence over IsObjectSelectAll: when true, ExternalObjects is welded and the
        /// canvas is ignored.
        /// </summary>
        public bool IsUseExternalObjects { get; set; }
        public List<IDrawObject> ExternalObjects { get; set; }
        /// <summary>
        /// Used only when external objects are off; true welds every object in the active layer
        /// instead of the current selection.
        /// </summary>
        public bool IsObjectSelectAll { get; set; }
        public double CellCenterOffsetX { get; set; } = 0;                      // _CellCenterOffset.x
        public double CellCenterOffsetY { get; set; } = 0;                      // _CellCenterOffset.y         
        public bool UseStream { get; set; }                                     // StreamLBAD Device를 Sequence에 사용할것인가
        public bool UseBlow { get; set; }                                       // Blow 동작을 수행할 것인가
        /// <summary>
        /// Milliseconds, passed straight to Thread.Sleep; a negative value other than -1 makes
        /// Sleep throw.
        /// </summary>
        public int IntervalTimeBlowOn { get; set; }                                // Blow On 이후 기다릴 시간
        /// <summary>
        /// Milliseconds waited after welding, with gas still on, before both gas outputs are
        /// cleared.
        /// </summary>
        public int IntervalTimeBlowOff { get; set; }                               // Blow Off 이전 기다릴 시간
        public bool NeedSetLaserTiming { get; set; }               // SetLaserTiming 필요할때만 true로 설정
    }

    /// <summary>
    /// TeachingRun 시퀀스 out param 정의
    /// </summary>
    public class SeqTeachingRun_OutParam : OutParam
    {
    }
}
