/*
 * Calibrates a laser scanner against a camera by visiting a grid of target points. Each point is
 * reached with an absolute jump, imaged, and searched for a pattern. The pattern's pixel position
 * becomes a field offset, and the scanner makes one relative jump to centre it before the offset
 * is checked against a limit. For each point a correction pair is published as an event, or zeros
 * on failure. The steps share their state through instance fields that Sequence_Enter and
 * InitSequenceVariable set up, so any run has to start at the entry step. The graph in Builder
 * fixes the order. Complete restores the scanner, restarts the camera live view and reports
 * success.
 */
namespace WeldingCommon.Sequences;

using Aurora.Api;
using AuroraLaserScanner;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Data;
using WeldingCommon.Settings;

public class SeqScannerCalibration
{
    // Sequence의 Action, Decision의 IDs은 구체적이게 기입할 필요가 있음.
    private const string SEQ_ENTER = $"[{nameof(SeqScannerCalibration)}] SEQ_ENTER";
    private const string SEQ_CHECK_INIT_CONDITION = $"[{nameof(SeqScannerCalibration)}] Check Init Condition";

    private const string SEQ_CAPTURE_NEXT_POSITION = $"[{nameof(SeqScannerCalibration)}] Capture Next Position";
    private const string SEQ_FIND_PATTERN = $"[{nameof(SeqScannerCalibration)}] Find Pattern";
    private const string SEQ_DECISION_FIND_RESULT = $"[{nameof(SeqScannerCalibration)}] Decision Find Result";
    private const string SEQ_DECISION_CHECK_OFFSET = $"[{nameof(SeqScannerCalibration)}] Decision Check Offset";

    private const string SEQ_SET_VISION_POSITION = $"[{nameof(SeqScannerCalibration)}] Set Vision Position";
    private const string SEQ_SET_VISION_POSITION_FAILED = $"[{nameof(SeqScannerCalibration)}] Set Vision Position Failed";
    private const string SEQ_DECISION_CHECK_NEXT_POSITION_EXISTS = $"[{nameof(SeqScannerCalibration)}] Decision Check Next Postion Exists";

    private const string SEQ_SAVE_RESULT_DATA = $"[{nameof(SeqScannerCalibration)}] Save Result Data";
    private const string SEQ_WRITE_COMPLETION_PLC_BIT = $"[{nameof(SeqScannerCalibration)}] Write Completion PLC Bit";
    private const string SEQ_COMPLETE = $"[{nameof(SeqScannerCalibration)}] SEQ_COMPLETE";

    private static readonly Logger Log = new Logger(nameof(SeqScannerCalibration));

    /// <summary>
    /// Sequence Context와 공유하는 Value Key값은 static하게 공유하면 편리함.
    /// </summary>
    private static class ContextKey
    {
        /// <summary>
        /// The class-name suffix keeps these keys apart from equally named keys that other
        /// sequences put into a shared context.
        /// </summary>
        public const string KEY_SEQUENCE_RESULT = $"{nameof(KEY_SEQUENCE_RESULT)}_{nameof(SeqScannerCalibration)}";
        public const string KEY_SEQUENCE_START_TIME = $"{nameof(KEY_SEQUENCE_START_TIME)}_{nameof(SeqScannerCalibration)}";
    }
    /// <summary>
    /// Step state, set by Sequence_Enter and InitSequenceVariable and then read and changed by the
    /// later steps of the same run.
    /// </summary>
    private SeqScannerCalibration_InitParam _InitParam;       // Initial Parameter
    private Scanner _Scanner;
    private SystemParameter _SystemParameter;
    private FieldScanParams _FieldScanParams;

    private PatternResult _PatternResult;
    private PatternAgentBase _PatternAgent;
    private ProcPatternInfo _ProcPatternInfo;
    private PatternInfo _PatternInfo;
    private ICameraDisplay _CameraDisplay;
    private CameraAgentBase _CameraAgent;
    private object _GrabImage;

    /// <summary>
    /// Index into _MarkingPositionList_MM of the point being calibrated, and the row index sent
    /// with each published correction.
    /// </summary>
    private int _PositionIndex = 0;

    private double _CurrentPositionX = 0;
    private double _CurrentPositionY = 0;
    private double _PatternOffsetX = 0;
    private double _PatternOffsetY = 0;
    /// <summary>
    /// Retry count for the offset check at the current point, reset by CaptureNextPosition so each
    /// point gets its own budget of 10.
    /// </summary>
    private int _CheckOffsetCount = 0;
    /// <summary>
    /// Number of relative centring jumps made for the current find. At 0, a found pattern causes
    /// one JumpRel and a re-find; at 1, the flow goes on to the offset check and the count returns
    /// to 0.
    /// </summary>
    private int _FindPatternCount = 0;
    private double _Score = 0;

    private int _JumpSleepTime = 0;


    /// <summary>
    /// Grid target points in field coordinates, centred on the origin and rotated by the tilt.
    /// Index is column * RowCount + row, because columns form the outer loop.
    /// </summary>
    private List<PointF> _MarkingPositionList_MM;

    /// <summary>
    /// The first Flows call lists the default successor of each step. The later calls add the extra
    /// edges that decisions choose by returning a step ID.
    /// </summary>
    public SequenceBuilder Builder()
    {
        SequenceBuilder builder = new SequenceBuilder(1000, true, LogLevel.Verbose);

        #region Add Action
        builder.AddAction(SEQ_ENTER, Sequence_Enter);
        builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);
        builder.AddAction(SEQ_CAPTURE_NEXT_POSITION, CaptureNextPosition);
        builder.AddAction(SEQ_FIND_PATTERN, FindPattern);        
        builder.AddDecision(SEQ_DECISION_FIND_RESULT, DecisionFindResult);
        builder.AddDecision(SEQ_DECISION_CHECK_OFFSET, DecisionCheckOffset);
        builder.AddAction(SEQ_SET_VISION_POSITION_FAILED, SetVisionPositionFailed);
        builder.AddAction(SEQ_SET_VISION_POSITION, SetVisionPosition);
        builder.AddDecision(SEQ_DECISION_CHECK_NEXT_POSITION_EXISTS, DecisionCheckNextPostionExists);
        builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
        builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
        builder.AddAction(SEQ_COMPLETE, Complete);
        #endregion

        // Sequence Flow Order 정의
        builder.Flows(
            builder.Init                             >
            builder[SEQ_ENTER]                       >
            builder[SEQ_CHECK_INIT_CONDITION]            >
            builder[SEQ_CAPTURE_NEXT_POSITION]           >
            builder[SEQ_FIND_PATTERN]                    >
            builder[SEQ_DECISION_FIND_RESULT]            >
            builder[SEQ_DECISION_CHECK_OFFSET]           >
            builder[SEQ_SET_VISION_POSITION]             >
            builder[SEQ_DECISION_CHECK_NEXT_POSITION_EXISTS] >
            builder[SEQ_SAVE_RESULT_DATA]                >
            builder[SEQ_WRITE_COMPLETION_PLC_BIT]        >
            builder[SEQ_COMPLETE]
        );

        // A failed find skips correction, records zeros, and moves on to the next point.
        builder.Flows(
            builder[SEQ_DECISION_FIND_RESULT]       >  builder[SEQ_SET_VISION_POSITION_FAILED]       >  builder[SEQ_DECISION_CHECK_NEXT_POSITION_EXISTS]
        );

        // Edge taken after the centring jump, so the pattern is searched again at the new
        // position.
        builder.Flows(
            builder[SEQ_DECISION_FIND_RESULT]       >  builder[SEQ_FIND_PATTERN]
        );

        // Offset still too large after 10 retries: the point is recorded as failed.
        builder.Flows(
            builder[SEQ_DECISION_CHECK_OFFSET]      >  builder[SEQ_SET_VISION_POSITION_FAILED]
        );

        // Offset too large but retries remain: search again, which through DecisionFindResult also
        // makes another centring jump.
        builder.Flows(
            builder[SEQ_DECISION_CHECK_OFFSET]      >  builder[SEQ_FIND_PATTERN]
        );

        // Loops back while grid points remain.
        builder.Flows(
            builder[SEQ_DECISION_CHECK_NEXT_POSITION_EXISTS]    >  builder[SEQ_CAPTURE_NEXT_POSITION]
        );

        // If the start condition fails, the flow goes straight to Complete, which then ends the
        // sequence.
        builder.Flows(
            builder[SEQ_CHECK_INIT_CONDITION]  > builder[SEQ_COMPLETE] > builder.Final
        );


        // Both handlers halt the scanner and return it to the origin when the sequence is stopped
        // or forced into error.
        builder.OnStopped(OnStopped);
        builder.OnForceError(OnForceError);

        return builder;
    }


    /// <summary>
    /// Entry step. It reads the init param and settings and prepares the devices and variables. On
    /// an inactive device it raises an alarm and returns null rather than SequenceAction.Ok().
    /// </summary>
    private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
    {
        Log.I("ScannerCalibration Start", nameof(Sequence_Enter));
        _InitParam = param.Param as SeqScannerCalibration_InitParam;

        // This setting supplies the jump speed, camera pixel size and lens magnification used by
        // later steps.
        _SystemParameter = context.GetSetting<SystemParameter>("SystemParameterTELVINIX");

        InitDev(context); // Device들 초기화

        if (CheckDeviceReady(context) == false) // 당장 실행가능한 장비인지 체크
        {
            AlarmManager.Alarm(200101);
            Log.E("The devices are not active.", nameof(Sequence_Enter));
            return null;
        }
        if (InitSequenceVariable(context) == false) // sequence에 들어가는 변수 초기화 (SeqmentParm 및 예외처리 포함)
        {
            AlarmManager.Alarm(200102);
            return null;
        }

        return SequenceAction.Ok();
    }

    /// <summary>
    /// Resets the counters, builds the target grid from the init param, and binds the pattern
    /// agent, pattern, display and camera for the configured field of view.
    /// </summary>
    private bool InitSequenceVariable(SequenceContext context)
    {
        _FieldScanParams = FieldScanParams.GetInstance();

        // One-step mode calibrates only the given index, which must be inside the grid built
        // below, or CaptureNextPosition throws.
        if(_InitParam.Is1StepCalibration)
            _PositionIndex = _InitParam.oneStepCalibrationIndex;
        else
            _PositionIndex = 0;
        _FindPatternCount = 0;      // 패턴 찾기 반복 횟수
        _JumpSleepTime = 400;  // JUMP후 대기시간 : 진동으로 인한 이슈가 발생하여 대기시간을 150에서 400으로 증가시킴
        #region Genrate Mark Grid Postion
        _MarkingPositionList_MM = new List<PointF>();
        float unitPosX = 0;
        float unitPosY = 0;
        float markPosX = 0;
        float markPosY = 0;

        // i % ColumnCount equals i here, so each axis is spaced UnitLength apart and centred on
        // zero. Example: 3 columns, 2 rows, UnitLength 10 give X -10, 0, 10 and Y -5, 5.
        for (int i = 0; i < _InitParam.ColumnCount; i++)
        {
            unitPosX = _InitParam.UnitLength * (i % _InitParam.ColumnCount - (_InitParam.ColumnCount - 1) / 2f);
            for (int j = 0; j < _InitParam.RowCount; j++)
            {
                unitPosY = _InitParam.UnitLength * (j % _InitParam.RowCount - (_InitParam.RowCount - 1) / 2f);
                // Rotates each point counter-clockwise by TiltingDegree. Example: (10, -5) at 90
                // degrees becomes x = 10*0 - (-5)*1 = 5 and y = 10*1 + (-5)*0 = 10.
                markPosX = unitPosX * (float)(Math.Cos(_InitParam.TiltingDegree * Math.PI / 180)) - unitPosY * (float)(Math.Sin(_InitParam.TiltingDegree * Math.PI / 180));
                markPosY = unitPosX * (float)(Math.Sin(_InitParam.TiltingDegree * Math.PI / 180)) + unitPosY * (float)(Math.Cos(_InitParam.TiltingDegree * Math.PI / 180));

                _MarkingPositionList_MM.Add(new PointF(markPosX, markPosY));
            }
        }
        #endregion

        #region Pattern Info

        _PatternAgent = FovPatternAgentManager.GetAgent(_InitParam.FovInfo.ToSubSysInfo());
        List<PatternInfo> list = _PatternAgent.GetMainPatterns(_InitParam.FovInfo);
        // Takes the second main pattern, so the field of view needs at least two, or indexing
        // throws.
        _PatternInfo = list[1];
        #endregion
        _CameraDisplay = CameraDisplayManager.GetDisplay(_InitParam.FovInfo, eDisplayType.Cross);
        _CameraAgent = CameraAgentManager.GetCameraAgent(_InitParam.FovInfo); 

        // If cloning fails, the error is only logged and _GrabImage keeps its previous value,
        // which DoGrab then passes to the grab.
        try
        {
            _GrabImage = _CameraAgent.CloneImageBuffer();
        }
        catch (Exception ex)
        {
            Log.E(ex.Message, nameof(InitSequenceVariable));
        }

        ClearCameraDisplay();

        return true;
    }
    /// <summary>
    /// Removes graphics drawn on the display. It runs at init and before each re-find, so older
    /// pattern overlays don't pile up.
    /// </summary>
    public void ClearCameraDisplay()
    {
        // 프로그램 종료 시 카메라 사망 이슈 해결
        if (_CameraAgent != null)
        {
            _CameraDisplay.ClearAllGraphics();
        }
    }

    private void InitDev(SequenceContext context)
    {
        _Scanner     = context.GetLaserScanner();
    }

    /// <summary>
    /// Returns false if any listed device is not activated. Here the only device listed is the
    /// scanner.
    /// </summary>
    private bool CheckDeviceReady(SequenceContext context)
    {
        List<string> list = new List<string>
        {
            "Scanner"
        };
        bool flag = true;
        foreach (string item in list)
        {
            if (!context.Devices[item].IsActivated)
            {
                flag = (flag && false);
            }
        }

        return flag;
    }

    // init condition 체크
    private bool CheckCondition()
    {
        if (CheckCondition_Interlock())
        {
            if (InitializeDeviceStatus())
            {
                return true;
            }
        }
        else
        {
            return false;
        }

        return false;
    }
    private bool CheckCondition_Interlock()
    {
        return true;
    }

    /// <summary>
    /// Sets the scanner jump speed from the system parameters before any jump in this run.
    /// </summary>
    private bool InitializeDeviceStatus()
    {
        _Scanner.SetJumpSpeed(_SystemParameter.FieldScanJumpSpeed);
        return true;
    }

    // 다음 시퀀스로 넘어가는 조건 달성 여부 체크 + 시퀀스 변수 초기화
    private string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
    {
        if (!CheckCondition())
        {
            AlarmManager.Alarm(200103);
            Log.E("Condition is not in state to start sequence.", nameof(CheckInitCondition)); // update log
            context.PutValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, false);
            return SEQ_COMPLETE; // go to complete
        }
        else
        {
            DateTime dateTime = DateTime.Now;
            context.PutValue<DateTime>(ContextKey.KEY_SEQUENCE_START_TIME, dateTime);
            Log.D("DoCrossLaserShot Sequence CheckInitCondition", nameof(CheckInitCondition));
        }

        return SEQ_CAPTURE_NEXT_POSITION;
    }

    /// <summary>
    /// Jumps to the grid point shifted by the master offset, then waits _JumpSleepTime ms before
    /// the grab. Example: point (5, 10) with offset (1, -2) jumps to (6, 8).
    /// </summary>
    private SequenceActionResult CaptureNextPosition(SequenceContext context, string id, SequenceActionResult param)
    {
        _CurrentPositionX = _MarkingPositionList_MM[_PositionIndex].X + _InitParam.MasterPosOffsetX;
        _CurrentPositionY = _MarkingPositionList_MM[_PositionIndex].Y + _InitParam.MasterPosOffsetY;

        _Scanner.JumpAbs(_CurrentPositionX, _CurrentPositionY);
        Thread.Sleep(_JumpSleepTime);
        Log.I(string.Format("Move Next Position [{0},{1}"
                             , _CurrentPositionX
                             , _CurrentPositionY), nameof(CaptureNextPosition));
         
        _CheckOffsetCount = 0;
        return SequenceAction.Ok();
    }

    /// <summary>
    /// Always returns Ok. Success or failure is carried to the next decision only through
    /// _PatternResult.
    /// </summary>
    private SequenceActionResult FindPattern(SequenceContext context, string id, SequenceActionResult param)
    {
        try
        {
            _GrabImage = DoGrab();
            // A grab or find exception is logged and clears _PatternResult, so the decision that
            // follows treats the point as not found.
            _PatternResult = _PatternAgent.Find(_PatternInfo, _GrabImage, _CameraDisplay);
        }
        catch (Exception ex)
        {
            _PatternResult = null;
            Log.E(ex.Message, nameof(FindPattern));
        }

        return SequenceAction.Ok();
    }

    /// <summary>
    /// Stops live view and grabs synchronously into the current buffer. The agent may hand back
    /// another object through ref, so the returned one is kept. Live view restarts only in
    /// Complete.
    /// </summary>
    public object DoGrab()
    {
        _CameraAgent.StopLive();

        object obj = _GrabImage;
        _CameraAgent.GrabSync(_CameraDisplay, ref obj);
        _GrabImage = obj;
        return _GrabImage;
    }

    /// <summary>
    /// Reads the found fixture origin in image pixels and turns it into a field offset from the
    /// image centre. The first success jumps by that offset to centre the pattern and searches
    /// again. The second success resets the counter and moves on to the limit check. No result, or
    /// a status other than Found, goes to the failed step.
    /// </summary>
    private string DecisionFindResult(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
    {
        double posX = 0.0;
        double posY = 0.0;
        if (_PatternResult != null && _PatternResult.Status == eFoundStatus.Found)
        {
            Log.I(string.Format("PatternResult : {0}", _PatternResult), nameof(DecisionFindResult));
            _PatternAgent.Draw(_PatternInfo, _PatternResult, _CameraDisplay, false);

            FixtureResult fixtureResult = _PatternResult.MoreInfo as FixtureResult;
            posX = fixtureResult.Origin.X;
            posY = fixtureResult.Origin.Y;

            TranslateImageToField(posX, posY, out _PatternOffsetX, out _PatternOffsetY);

            Log.I(string.Format("PatternOffsetX : {0}, PatternOffsetY : {1}", _PatternOffsetX, _PatternOffsetY), nameof(DecisionFindResult));

            if(_FindPatternCount < 1)
            {
                _FindPatternCount++;

                _Scanner.JumpRel(_PatternOffsetX, _PatternOffsetY);

                Log.I(string.Format("Move Rel Position [{0},{1}"
                             , _PatternOffsetX
                             , _PatternOffsetY), nameof(DecisionFindResult));

                Thread.Sleep(_JumpSleepTime);

                ClearCameraDisplay();
                return SEQ_FIND_PATTERN;
            }
            else
            {
                _FindPatternCount = 0;
                return SEQ_DECISION_CHECK_OFFSET; 
            }
        }
        else
        {
            return SEQ_SET_VISION_POSITION_FAILED;
        }
    }
    /// <summary>
    /// Scales pixels to field units by CameraPixelSize / LensMagnification / 1000 and measures from
    /// the image centre, with Y flipped. Example: width 2000, pixel 5, magnification 1 give a
    /// 10-wide field, and image X 1200 gives 6 - 5 = 1. With height 1000 and image Y 300, the
    /// result is 2.5 - 1.5 = 1. Theta is 0, so the rotation leaves the values unchanged.
    /// </summary>
    private void TranslateImageToField(double imgPosX, double imgPosY, out double realPosX, out double realPosY)
    {
        //Vision Config
        CamConfig camConfig = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;
        int widthPixelcount = _FieldScanParams.GetimageSizeWidthChild();
        int heightPixelcount = _FieldScanParams.GetimageSizeHeightChild();

        double offsetX = 0;
        double offsetY = 0;
        double nFovSizeX = widthPixelcount * _SystemParameter.CameraPixelSize / _SystemParameter.LensMagnification / 1000;
        double nFovSizeY = heightPixelcount * _SystemParameter.CameraPixelSize / _SystemParameter.LensMagnification / 1000;

        offsetX = imgPosX * _SystemParameter.CameraPixelSize / _SystemParameter.LensMagnification / 1000 - nFovSizeX * 0.5;
        offsetY = nFovSizeY * 0.5 - imgPosY * _SystemParameter.CameraPixelSize / _SystemParameter.LensMagnification / 1000;

        double theta = 0;

        realPosX = offsetX * Math.Cos(theta) + offsetY * Math.Sin(theta);
        realPosY = -offsetX * Math.Sin(theta) + offsetY * Math.Cos(theta);
    }


    /// <summary>
    /// Passes when the larger of |offsetX| and |offsetY| is below CheckOffset. Example: limit 0.05
    /// and offsets (0.03, -0.07) give max 0.07, so the step retries. Up to 10 retries are counted,
    /// and the next failure after those goes to the failed step.
    /// </summary>
    private string DecisionCheckOffset(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
    {
        Log.I(string.Format("Find Pattern Result Offset:[{0},{1}"
                             + "]"
                             + " Score:[{2}]"
                             , _PatternOffsetX
                             , _PatternOffsetY
                             , _Score), nameof(DecisionCheckOffset));

        if (Math.Max(Math.Abs(_PatternOffsetX), Math.Abs(_PatternOffsetY)) < _InitParam.CheckOffset)
        {
            Log.I(string.Format("Check Offset Result True Criteria:[{0}" 
                                + "]"
                                + " Max Offset:[{1}"
                                , _InitParam.CheckOffset
                                , Math.Max(Math.Abs(_PatternOffsetX), Math.Abs(_PatternOffsetY))), nameof(DecisionCheckOffset));

            return SEQ_SET_VISION_POSITION;
        }
        else if(_CheckOffsetCount < 10)
        {
            _CheckOffsetCount++;
            Log.I(string.Format("Check Offset Result True Criteria:[{0}"
                                + "]"
                                + " Max Offset:[{1}"
                                , _InitParam.CheckOffset
                                , Math.Max(Math.Abs(_PatternOffsetX), Math.Abs(_PatternOffsetY))), nameof(DecisionCheckOffset));

            return SEQ_FIND_PATTERN;
        }
        else
        {
            Log.E(string.Format("ERROR_CHECK_OFFSET_COUNT_OVER"), nameof(DecisionCheckOffset));

            return SEQ_SET_VISION_POSITION_FAILED;
        }
    }

    /// <summary>
    /// Reads the scanner position reached after centring and publishes a correction for the current
    /// index, truncated to int after scaling by ScaleXYFactor. Vision mode sends measured * factor.
    /// Laser mode sends (2 * nominal - measured) * factor, where nominal is the grid point without
    /// the master offset. Example: nominal 10, measured 10.2, factor 1000 gives 9800. The 100 ms
    /// sleep follows each publish.
    /// </summary>
    private SequenceActionResult SetVisionPosition(SequenceContext context, string id, SequenceActionResult param)
    {
        double measuredX, measuredY;
        _Scanner.GetXYPos(out measuredX, out measuredY); //단위? (mm)
        
        // Vision Calibration인 경우
        if (_InitParam.IsVisionCalibration)
        {
            int XpointCorrection = (int)(measuredX * _Scanner.Config.ScaleXYFactor);
            int YpointCorrection = (int)(measuredY * _Scanner.Config.ScaleXYFactor);

            UpdateDataGridItem updateDataGridItem = new UpdateDataGridItem(_PositionIndex, XpointCorrection, YpointCorrection);
            context.EventPublisher.Publish(new EventMessage(context.SequenceId, context.SequenceId, updateDataGridItem));
            Thread.Sleep(100);
            Log.I(string.Format("UPDATE_VISION_CORRECTION_TABLE;{0};{1};{2}"
                                , _PositionIndex
                                , XpointCorrection
                                , YpointCorrection), nameof(SetVisionPosition));
        }
        else
        {
            int XpointCorrection = (int)(((_CurrentPositionX - _InitParam.MasterPosOffsetX) * 2 - measuredX) * _Scanner.Config.ScaleXYFactor);
            int YpointCorrection = (int)(((_CurrentPositionY - _InitParam.MasterPosOffsetY) * 2 - measuredY) * _Scanner.Config.ScaleXYFactor);

            UpdateDataGridItem updateDataGridItem = new UpdateDataGridItem(_PositionIndex, XpointCorrection, YpointCorrection);
            context.EventPublisher.Publish(new EventMessage(context.SequenceId, context.SequenceId, updateDataGridItem));
            Thread.Sleep(100);
            Log.I(string.Format("UPDATE_LASER_CORRECTION_TABLE;{0};{1};{2}"
                                , _PositionIndex
                                , XpointCorrection
                                , YpointCorrection), nameof(SetVisionPosition));
        }

        return SequenceAction.Ok();
    }

    /// <summary>
    /// Publishes a 0, 0 correction for the current index in both modes, so every visited point
    /// still gets a grid entry before the flow moves to the next point.
    /// </summary>
    private SequenceActionResult SetVisionPositionFailed(SequenceContext context, string id, SequenceActionResult param)
    {
        if (_InitParam.IsVisionCalibration)
        {
            UpdateDataGridItem updateDataGridItem = new UpdateDataGridItem(_PositionIndex, 0, 0);
            context.EventPublisher.Publish(new EventMessage(context.SequenceId, context.SequenceId, updateDataGridItem));
            Thread.Sleep(100);
            Log.I(string.Format("UPDATE_VISION_CORRECTION_TABLE;{0};{1};{2}"
                                , _PositionIndex
                                , 0
                                , 0), nameof(SetVisionPositionFailed));
        }
        else
        {
            UpdateDataGridItem updateDataGridItem = new UpdateDataGridItem(_PositionIndex, 0, 0);
            context.EventPublisher.Publish(new EventMessage(context.SequenceId, context.SequenceId, updateDataGridItem));
            Thread.Sleep(100);
            Log.I(string.Format("UPDATE_VISION_CORRECTION_TABLE;{0};{1};{2}"
                                , _PositionIndex
                                , 0
                                , 0), nameof(SetVisionPositionFailed));

        }

        return SequenceAction.Ok();
    }


    /// <summary>
    /// One-step mode stops after its single point. Otherwise it advances the index and loops until
    /// the grid is used up.
    /// </summary>
    private string DecisionCheckNextPostionExists(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
    {
        if(_InitParam.Is1StepCalibration)
            return SEQ_SAVE_RESULT_DATA; // go to Complete
        else
        {
            _PositionIndex++;
            if (_PositionIndex < _MarkingPositionList_MM.Count)
            {
                return SEQ_CAPTURE_NEXT_POSITION;
            }
            else
            {
                return SEQ_SAVE_RESULT_DATA; // go to Complete
            }
        }
    }

    // sequence 결과값 저장
    private SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
    {
        // sequence 결과값 저장
        context.PutValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, true);
        return SequenceAction.Ok();
    }

    /// <summary>
    /// Only logs. No PLC write happens in this step.
    /// </summary>
    private SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
    {
        Log.D("ScannerCalibration Sequence WriteCompletionPLCBit", nameof(WriteCompletionPLCBit));
        return SequenceAction.Ok();
    }

    /// <summary>
    /// The result defaults to false if the context holds no value. A false result raises alarm
    /// 200100. Live view, stopped by DoGrab, is restarted here.
    /// </summary>
    private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
    {
        RestoreDeviceStatus(); //장비 정상 복귀

        Log.I("ScannerCalibration Complete", nameof(Complete));
        bool value = false;
        context.TryGetValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, out value);

        SeqScannerCalibration_OutParam outParam = new SeqScannerCalibration_OutParam
        {
            Success = value
        };

        if(value == false)
        {
            AlarmManager.Alarm(200100);
        }

        Log.D("ScannerCalibration Sequence Complete", nameof(Complete));

        _CameraAgent.StartLive(_CameraDisplay);

        return SequenceAction.Ok(outParam);
    }

    /// <summary>
    /// Selects correction table 1, writes 0 through WriteDA on channel 1, and jumps to the origin.
    /// The last two are queued as list functions. The return value is not used by Complete.
    /// </summary>
    private bool RestoreDeviceStatus()
    {
        _Scanner.SelectCorrectionTable(1);
        _Scanner.WriteDA(1u, 0f, eFunctionType.List);
        _Scanner.JumpAbs(0.0, 0.0, eFunctionType.List);
        return true;
    }

    #region External Shot Stop Method 

    /// <summary>
    /// Halts scanner execution, then writes 0 through WriteDA and returns to the origin, like
    /// RestoreDeviceStatus but without selecting a correction table or restarting live view.
    /// </summary>
    private void OnForceError(SequenceContext arg1, string arg2)
    {
        _Scanner.StopExecution();
        _Scanner.WriteDA(1u, 0f, eFunctionType.List);
        _Scanner.JumpAbs(0.0, 0.0, eFunctionType.List);
        Log.E("ScannerCalibration Sequence is stopped", nameof(OnForceError));
    }

    /// <summary>
    /// Same scanner shutdown as OnForceError, run when the sequence is stopped.
    /// </summary>
    private void OnStopped(SequenceContext obj)
    {
        _Scanner.StopExecution();
        _Scanner.WriteDA(1u, 0f, eFunctionType.List);
        _Scanner.JumpAbs(0.0, 0.0, eFunctionType.List);
        Log.E("ScannerCalibration Sequence is stopped", nameof(OnStopped));
    }
    #endregion
}
