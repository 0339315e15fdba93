/*
 * Builds a step sequence that turns the selected drawing objects into scanner jump, mark and arc
 * commands for welding, optionally framed by start-list and end-list calls. Control runs through
 * the steps in the order set in Builder. It covers setup and a device check, then a decision that
 * can skip to Complete, then optional on-the-fly and record-signal setup, per-object loading,
 * teardown of those options, and a result flag that Complete copies into the shared result. The
 * loaders share the last commanded position in _LastX/_LastY and add the on-the-fly and external
 * offsets to every absolute coordinate they send. The result, settings, ratio and timing fields
 * are static, so every instance shares them.
 */
using Aurora.Api;
using AuroraLaser;
using AuroraLaserScanner;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using WeldingCommon.Alarm;
using WeldingCommon.Settings;

namespace WeldingCommon.Sequences
{
    public class SeqUploadWeldingList
    {
        /// <summary>
        /// Keys for values stored in the SequenceContext. The result flag is written as false by
        /// CheckInitCondition on failure and as true by SaveResultData, and Complete reads it back.
        /// The class name is appended so these keys do not collide with keys of other sequences
        /// sharing a context.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_SeqUploadWeldingList";
            public const string KEY_SEQUENCE_START_TIME = "KEY_SEQUENCE_START_TIME_SeqUploadWeldingList";
        }

        private static readonly Logger Log = new Logger("SeqUploadWeldingList");

        /// <summary>
        /// These strings are both the step ids registered in Builder and the branch names that
        /// CheckInitCondition returns, so a renamed constant changes both at once and the flows
        /// stay consistent.
        /// </summary>
        private const string SEQ_ENTER = "[SeqUploadWeldingList] SEQ_ENTER";
        private const string SEQ_CHECK_INIT_CONDITION = "[SeqUploadWeldingList] Check Init Condition";

        private const string SEQ_MARKING_ON_THE_FLY_ON = "[SeqUploadWeldingList] Marking OnTheFly On";
        private const string SEQ_RECORD_SIGNAL_ON = "[SeqUploadWeldingList] Record Signal On";
        private const string SEQ_LOAD_DRAW_OBJECT_SCANNER_PARAM = "[SeqUploadWeldingList] Load DrawObjectScannerParam";
        private const string SEQ_MARKING_ON_THE_FLY_OFF = "[SeqUploadWeldingList] Marking OnTheFly Off";
        private const string SEQ_RECORD_SIGNAL_OFF = "[SeqUploadWeldingList] Record Signal Off";

        private const string SEQ_SAVE_RESULT_DATA = "[SeqUploadWeldingList] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT = "[SeqUploadWeldingList] Write Completion PLC Bit";

        private const string SEQ_COMPLETE = "[SeqUploadWeldingList] SEQ_COMPLETE";

        /// <summary>
        /// Set from the start parameter in Sequence_Enter and read by almost every later step: the
        /// selected object list, the list start/end switch and the cell offsets.
        /// </summary>
        private SeqUploadWeldingList_InitParam _InitParam;
        private Scanner _Scanner;
        private Laser _Laser;
        private LaserPowerCalParam _LaserPowerCalParam;
        /// <summary>
        /// On-the-fly offsets added to every object coordinate. InitSequenceVariable resets them to
        /// 0 and MarkingOnTheFlyOn fills them only in X coordinate mode, so rotate mode and runs
        /// without on-the-fly use no offset.
        /// </summary>
        private double _FlyOffsetX;
        private double _FlyOffsetY;

        /// <summary>
        /// Static start stamp set at the end of Sequence_Enter; Complete subtracts it from the
        /// current time to log how long the run took.
        /// </summary>
        private static DateTime _UploadstartTime;
        private static TimeSpan _UploadSpanTime;

        /// <summary>
        /// Last commanded scanner position, offsets included. Loaders compare an object's start
        /// against it to skip a jump when the head is already there, then store their own end
        /// point. Setting it to NaN makes that comparison fail, which forces a jump.
        /// </summary>
        private double _LastX = 0;
        private double _LastY = 0;

        /// <summary>
        /// Share of LaserPower1 in the total power as a rounded percentage, recomputed by
        /// SetScannerProcessCondition for each object and used there to split power on
        /// single-channel lasers.
        /// </summary>
        private static int _CenterRingRatio = 0;
        private static float _LaserPowerRatio = 0;

        /// <summary>
        /// One static output object shared by every run; Sequence_Enter creates it once and clears
        /// it at each start, and Complete returns it.
        /// </summary>
        private static SeqUploadWeldingList_OutParam result;
        /// <summary>
        /// Degrees by which every selected object is rotated before marking in rotate on-the-fly
        /// mode; MarkingOnTheFlyOff rotates them back by the same amount, and the encoder wait
        /// angle is offset by it too.
        /// </summary>
        private const int ROTATION_DEGREE = 15;
        /// <summary>
        /// Filled from the start parameter's cell measure center offsets in
        /// LoadDrawObjectScannerParam and added, like the fly offsets, to every object coordinate.
        /// </summary>
        private PointF _ExternalCommandOffset = new PointF(0, 0);

        /// <summary>
        /// Parameter set of the first selected object, loaded in InitializeDeviceStatus only to
        /// program the laser timing before any object is marked.
        /// </summary>
        private ScannerParam _ScannerParam;

        /// <summary>
        /// Static copy of the "Sequence" settings; its GroupRamingUse flag decides whether groups
        /// are marked as one ramped path or object by object.
        /// </summary>
        private static SequenceSetting _SequenceSetting;

        /// <summary>
        /// Registers each step under its name and then wires two flows: the main chain from Init
        /// through every step to Complete, and a short path that CheckInitCondition can pick to
        /// jump straight to Complete and Final.
        /// </summary>
        public SequenceBuilder Builder()
        {
            SequenceBuilder builder = new SequenceBuilder(1000, true, LogLevel.Info);
            builder.AddAction(SEQ_ENTER, Sequence_Enter);
            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);

            builder.AddAction(SEQ_MARKING_ON_THE_FLY_ON, MarkingOnTheFlyOn);
            builder.AddAction(SEQ_RECORD_SIGNAL_ON, RecordSignalOn);
            builder.AddAction(SEQ_LOAD_DRAW_OBJECT_SCANNER_PARAM, LoadDrawObjectScannerParam);
            builder.AddAction(SEQ_MARKING_ON_THE_FLY_OFF, MarkingOnTheFlyOff);
            builder.AddAction(SEQ_RECORD_SIGNAL_OFF, RecordSignalOff);
            
            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // Main path: each action step passes control to the next one in this order, so
            // on-the-fly and record-signal setup always run before objects are loaded and are torn
            // down after.
            builder.Flows(
                builder.Init > builder[SEQ_ENTER]
                            > builder[SEQ_CHECK_INIT_CONDITION]

                            > builder[SEQ_MARKING_ON_THE_FLY_ON]
                            > builder[SEQ_RECORD_SIGNAL_ON]
                            > builder[SEQ_LOAD_DRAW_OBJECT_SCANNER_PARAM]
                            > builder[SEQ_MARKING_ON_THE_FLY_OFF]
                            > builder[SEQ_RECORD_SIGNAL_OFF]
                            
                            > builder[SEQ_SAVE_RESULT_DATA]
                            > builder[SEQ_WRITE_COMPLETION_PLC_BIT]
                            > builder[SEQ_COMPLETE]
            );

            // Used when CheckInitCondition returns SEQ_COMPLETE: the on-the-fly, loading and
            // result steps are skipped, so the result flag stays false and Complete raises the
            // failure alarm.
            builder.Flows(
                builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_COMPLETE] > builder.Final
            );

            // Both handlers registered here only write a log line.
            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);

            return builder;
        }

        /// <summary>
        /// First step. It stores the start parameter and the power calibration and sequence
        /// settings, resets the shared result, fetches the scanner and laser, checks that the
        /// scanner device is active and loads the calibration tables. On a failed check it raises
        /// an alarm and returns null instead of Ok.
        /// </summary>
        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I("SeqUploadWeldingList Start");
            _InitParam = param.Param as SeqUploadWeldingList_InitParam;

            _LaserPowerCalParam = context.GetSetting<LaserPowerCalParam>("LaserPowerCalParam");
            _SequenceSetting = context.Settings["Sequence"] as SequenceSetting;
            // The result object is created lazily on the first run and reused afterwards, so it
            // must be cleared here to drop values left from the previous run.
            if (result == null)
                result = new SeqUploadWeldingList_OutParam();
            result.Clear();
            InitDev(context);
            // Devices are fetched before this check; only the "Scanner" entry is checked, so an
            // inactive laser device is not caught here.
            if (!CheckDeviceReady(context))
            {
                AlarmManager.Alarm(201201, true, true);
                Log.E("The devices are not active.");
                return null;
            }

            if (!InitSequenceVariable(context))
            {
                AlarmManager.Alarm(201202, true, true);
                return null;
            }
            // Stamped after all checks pass, so the duration logged in Complete covers the work
            // from here to the end.
            _UploadstartTime = DateTime.Now;
            return SequenceAction.Ok();
        }

        private bool InitSequenceVariable(SequenceContext context)
        {
            // Loads the center-beam and ring-beam calibration tables from the file paths kept in
            // the same parameter object; this must happen before SetScannerProcessCondition
            // converts watts with them.
            _LaserPowerCalParam.Initialize(_LaserPowerCalParam.PowerCalibrationCenterBeamCSVFile, _LaserPowerCalParam.PowerCalibrationRingBeamCSVFile);

            // Reset for each run so offsets from an earlier on-the-fly run do not shift objects in
            // a run without on-the-fly or in rotate mode.
            _FlyOffsetX = 0;
            _FlyOffsetY = 0;

            return true;
        }

        private void InitDev(SequenceContext context)
        {
            _Scanner = context.GetLaserScanner();
            _Laser = context.GetLaser();
        }

        /// <summary>
        /// Returns false if any device named in the list is not activated. The list holds just the
        /// scanner, so the result depends only on context.Devices["Scanner"].IsActivated.
        /// </summary>
        private bool CheckDeviceReady(SequenceContext context)
        {
            List<string> devices = new List<string>()
            {
                "Scanner"
            };

            bool result = true;

            foreach (string dev in devices)
            {
                if (!context.Devices[dev].IsActivated)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The interlock is checked before InitializeDeviceStatus because the latter already sends
        /// commands: it may open the scanner list and set laser timing.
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

        /// <summary>
        /// Interlock check; in this code it returns true unconditionally, so the start condition
        /// depends only on InitializeDeviceStatus.
        /// </summary>
        private bool CheckCondition_Interlock()
        {
            return true;
        }

        /// <summary>
        /// Opens the scanner command list when IncludeListStartEnd is set; RestoreDeviceStatus
        /// closes it under the same flag. It then programs laser frequency and pulse duration from
        /// the first selected object's parameter set. The selected list must hold at least one
        /// object, because element 0 is read directly.
        /// </summary>
        private bool InitializeDeviceStatus()
        {
            //List Mode 진입
            if (_InitParam.IncludeListStartEnd)
            {
                _Scanner.SetStartList(_InitParam.WeldingScannerListNo);
            }

            //특정 작성아이템 Scanner 속성들 로딩
            IDrawObject firstObject = _InitParam.SelectedDrawObjectList[0];

            // ScannerParamID is treated as 1-based here, for example ID 3 selects
            // ScannerParams[2]. The loaders instead index ScannerParams with ScannerParamNo
            // directly.
            int paramIndex = firstObject.ScannerParamID - 1;
            _ScannerParam = ScannerCanvasUserCtrl.ScannerParams[paramIndex];

            // The frequency is cast to uint, which drops any fraction, and the same pulse duration
            // is passed for both pulse-length arguments.
            _Scanner.SetLaserTiming((uint)_ScannerParam.LaserFrequency, _ScannerParam.LaserPulseDuration, _ScannerParam.LaserPulseDuration);
            Log.D(String.Format($"[SetLaserTiming] LaserFrequency : {_ScannerParam.LaserFrequency}, LaserPulseDuration : {_ScannerParam.LaserPulseDuration}"));
            return true;
        }

        /// <summary>
        /// Decision step. On failure it raises alarm 201203, stores a false result and routes to
        /// SEQ_COMPLETE, where Complete also raises 201200. On success it stores the start time in
        /// the context and continues to the on-the-fly step.
        /// </summary>
        private string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            if (!CheckCondition())
            {
                AlarmManager.Alarm(201203, true, true);
                Log.E("Condition is not in state to start sequence.");
                context.PutValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, false);
                return SEQ_COMPLETE;
            }
            DateTime startTime = DateTime.Now;
            context.PutValue<DateTime>(ContextKey.KEY_SEQUENCE_START_TIME, startTime);
            Log.D("UploadWeldingList Sequence CheckInitCondition");

            return SEQ_MARKING_ON_THE_FLY_ON;
        }

        /// <summary>
        /// Does nothing unless on-the-fly marking is enabled. X mode sets the X encoder resolution,
        /// waits for the encoder start position and loads the fly offsets. Rotate mode sets the
        /// rotary resolution, rotates every selected object and waits for a rotated encoder angle.
        /// In both modes encoder store 0x00 and a timer restart follow, which MarkingOnTheFlyOff
        /// pairs with encoder store 0x01.
        /// </summary>
        private SequenceActionResult MarkingOnTheFlyOn(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Scanner.Config.UseMarkingOnTheFly)
            {
                if (_Scanner.Config.OnTheFlyCoordinate == eOntheFlyCoordinate.X)
                {
                    _Scanner.SetFlyX(_Scanner.Config.MarkingOnTheFlyEncoderResolutionX);
                    _Scanner.WaitForEncoderX(_Scanner.Config.MarkingStartEncoderPositionX);
                    // These offsets are the only on-the-fly values that reach the geometry; every
                    // loader adds them to its coordinates.
                    _FlyOffsetX = _Scanner.Config.MarkingOntheFlyOffsetX;
                    _FlyOffsetY = _Scanner.Config.MarkingOntheFlyOffsetY;
                }
                else if (_Scanner.Config.OnTheFlyCoordinate == eOntheFlyCoordinate.ROTATE)
                {
                    Log.I(String.Format($"MOTF 사용, Rotate 보상"));

                    // In rotate mode the fly offsets stay at the 0 set by InitSequenceVariable;
                    // compensation comes from rotating the objects themselves.
                    _Scanner.SetFlyRotate(_Scanner.Config.MarkingOnTheFlyEncoderResolutionRotate);

                    foreach (IDrawObject obj in _InitParam.SelectedDrawObjectList)
                    {
                        // This changes the shared drawing objects in place. MarkingOnTheFlyOff
                        // applies the matching -15 degree rotation about the same center, so the
                        // two steps must stay paired.
                        obj.Rotate(ROTATION_DEGREE, new UnitPoint(_Scanner.Config.MarkingOnTheFlyRotateCenterX, _Scanner.Config.MarkingOnTheFlyRotateCenterY));
                    }

                    // The wait angle is the configured minimum plus the same 15 degrees, for
                    // example a minimum of 30 gives a wait at 45.
                    double waitEncoderRotate = (_Scanner.Config.MarkingRangeMinRotate + ROTATION_DEGREE);

                    _Scanner.WaitForEncoderRotateX(waitEncoderRotate);
                }
                _Scanner.StoreEncoder(0x00);
                _Scanner.SaveAndRestartTimer();
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// When record signals are enabled, restarts the timer and starts the trigger with the
        /// configured period and four signal types. RecordSignalOff sends the same types with
        /// period 0.
        /// </summary>
        private SequenceActionResult RecordSignalOn(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Scanner.Config.UseRecordSignal)
            {
                _Scanner.SaveAndRestartTimer();
                _Scanner.SetTrigger((uint)_Scanner.Config.RecordPeriod, _Scanner.Config.RecordSignalType1, _Scanner.Config.RecordSignalType2,
                                        _Scanner.Config.RecordSignalType3, _Scanner.Config.RecordSignalType4);
            }

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Seeds the last position from the scanner, sets the external offset and records the first
        /// object's set power and speed in the result before loading every selected object. The
        /// selected list must not be empty, because First() is called on it.
        /// </summary>
        private SequenceActionResult LoadDrawObjectScannerParam(SequenceContext context, string id, SequenceActionResult param)
        {
            // Seeding with the scanner's reported position lets the first object skip its jump
            // when the head already sits at that object's start.
            _Scanner.GetXYPos(out _LastX, out _LastY);
            _ExternalCommandOffset.X = (float)_InitParam.CellMeasureCenterOffsetX;
            _ExternalCommandOffset.Y = (float)_InitParam.CellMeasureCenterOffsetY;

            ScannerParam scParam = getScannerParameter(_InitParam.SelectedDrawObjectList.First());
            if (scParam != null)
            {
                // The reported power is the sum of both channel powers, for example 300 and 100
                // give 400. This step is skipped when the first object's type has no parameter
                // lookup and getScannerParameter returns null.
                result.SettingPower = scParam.LaserPower1 + scParam.LaserPower2;
                result.SettingVelocity = scParam.MarkSpeed;
            }

            // The returned count is kept only in this local.
            int markingCount = FuncLoadDrawObjectScannerParam(_InitParam.SelectedDrawObjectList);

            return SequenceAction.Ok();
        }

        /// <summary>
        /// Loads each object in list order and adds up the counts returned per object, so scanner
        /// commands are issued in the order of the selection.
        /// </summary>
        private int FuncLoadDrawObjectScannerParam(List<IDrawObject> objects)
        {
            int count = 0;

            foreach (IDrawObject obj in objects)
            {
                count = count + FuncLoadDrawObjectScannerParamSelected(obj);
            }

            return count;
        }

        /// <summary>
        /// With group ramping enabled the whole group is sent as one continuous ramped path.
        /// Otherwise the sub objects are loaded in order, and the whole pass is repeated
        /// MarkingCount times. Each sub object is also repeated by its own NumberOfCount, so a
        /// MarkingCount of 2 and a sub-object count of 3 give 6 passes of that sub object.
        /// </summary>
        private int LoadGroupScannerParam(Group obj)
        {
            int count = 0;

            if (_SequenceSetting.GroupRamingUse)
            {
                count = GroupRampingScannerParam(obj);
            }

            else
            {
                for (uint i = 0; i < obj.MarkingCount; i++)
                {
                    foreach (IDrawObject drawObj in obj.SubObjects)
                    {
                        count = count + FuncLoadDrawObjectScannerParamSelected(drawObj);
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Loads one object and returns how many objects were loaded. Disabled objects add nothing.
        /// The object's parameter set gives the repeat count, and 0 is treated as 1. Within each
        /// repeat, the object's type picks the matching loader.
        /// </summary>
        private int FuncLoadDrawObjectScannerParamSelected(IDrawObject obj)
        {
            if (!obj.Enabled) return 0;   //Enabled가 false이면 리턴
            uint markingCount = getScannerParameter(obj).NumberOfCount;
            if (markingCount == 0) markingCount = 1;
            int count = 0;
            for (int i = 0; i < markingCount; i++)
            {
                // From the second repeat on the last position is set to NaN. Every tolerance check
                // with NaN is false, so the loader jumps back to the object's start instead of
                // treating the head as already there.
                if (i > 0)
                {
                    _LastX = double.NaN;
                    _LastY = double.NaN;
                }

                if (obj is Line)
                {
                    LoadLineScannerParam((Line)obj);
                    count++;
                }
                else if (obj is Dot)
                {
                    LoadDotScannerParam((Dot)obj);
                    count++;
                }
                else if (obj is Spline)
                {
                    LoadSplineScannerParam((Spline)obj);
                    count++;
                }
                else if (obj is SnowMan)
                {
                    LoadSnowManScannerParam((SnowMan)obj);
                    count++;
                }
                else if (obj is Arc)
                {
                    var arcObj = (Arc)obj;
                    // A hatched arc marks its outline and its hatch objects. The two lambdas let
                    // the switch below choose their order, and both add to the same count.
                    if (arcObj.UseHatching)
                    {
                        var objs = arcObj.GetHatchObjects();
                        Action markEdge = () =>
                        {
                            LoadArcScannerParam(arcObj);
                            count++;
                        };
                        Action markHatch = () =>
                        {
                            // Hatch objects go back through this method, so each one uses its own
                            // parameter set, repeat count and enabled flag.
                            foreach (IDrawObject hatchObj in objs)
                            {
                                if (arcObj.HatchMarkType == Arc.eHatchMarkType.EDGE_LINE_FIRST)
                                {
                                    var arc = hatchObj as Arc;
                                    // In the EDGE_LINE_FIRST order, hatch arcs carrying this
                                    // InnerArcFlag value are left out, and the outline itself is
                                    // not marked in that case.
                                    if (arc != null && arc.InnerArcFlag == 7123)
                                    {
                                        continue;
                                    }
                                }
                                count += FuncLoadDrawObjectScannerParamSelected(hatchObj);
                            }
                        };

                        // EDGE_FIRST marks the outline and then the hatch, and EDGE_LAST does the
                        // reverse. Any HatchMarkType value not listed here marks neither.
                        switch (arcObj.HatchMarkType)
                        {
                            case Arc.eHatchMarkType.EDGE_FIRST:
                                markEdge();
                                markHatch();
                                break;
                            case Arc.eHatchMarkType.EDGE_LAST:
                                markHatch();
                                markEdge();
                                break;
                            case Arc.eHatchMarkType.EDGE_LINE_FIRST:
                                markHatch();
                                break;
                        }
                    }
                    else
                    {
                        LoadArcScannerParam((Arc)obj);
                        count++;
                    }
                    count++;
                }
                else if (obj is Arc3Point)
                {
                    LoadArc3PScannerParam((Arc3Point)obj);
                    count++;
                }
                else if (obj is ZigZag)
                {
                    LoadZigzagScannerParam((ZigZag)obj);
                    count++;
                }
                else if (obj is Group)
                {
                    // A nested group follows the group rules, and its count is added to this
                    // repeat's count.
                    count += LoadGroupScannerParam((Group)obj);
                }
            }

            return count;
        }

        /// <summary>
        /// Marks a group of lines and arcs as one path with a power ramp over its whole length. It
        /// sets the process condition, zeroes power and jumps to the first start, then steps every
        /// ArcRampingInterval along each sub object. At each step it writes the ramped power for
        /// the cumulative distance and marks to that point. Other sub-object types have length 0
        /// and are skipped.
        /// </summary>
        private int GroupRampingScannerParam(Group obj)
        {
            int count = 0;

            // 오프셋 처리 로직은 FuncLoadDrawObjectScannerParamSelected 및 기타 장비 로직과 동일하게 유지
            double flyX = _FlyOffsetX + _ExternalCommandOffset.X;
            // Same offset rule as the single-object loaders: on-the-fly offset plus external
            // offset.
            double flyY = _FlyOffsetY + _ExternalCommandOffset.Y;

            // Unlike the 1-based lookup in InitializeDeviceStatus, ScannerParamNo indexes the
            // parameter list directly.
            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            // 공정 조건(Delay, 기본 파워 등) 설정
            SetScannerProcessCondition(param, out laser1Val, out laser2Val);

            // 안전을 위해 초기 상태는 0으로 셋업 및 시작점 이동
            _Scanner.WriteDA(1, 0.0f, eFunctionType.UICSET);
            // Both channels are zeroed before the jump; SetScannerProcessCondition has just
            // written working power to them.
            _Scanner.WriteDA(2, 0.0f, eFunctionType.UICSET);

            // 전체 궤적의 시작점으로 이동 (점프)
            _Scanner.JumpAbs(obj.SubObjects[0].PF1.X + flyX, obj.SubObjects[0].PF1.Y + flyY, eFunctionType.UICSET);
            // The last position is set to the first start, so the first sub object's gap check
            // passes and no second jump is sent.
            _LastX = obj.SubObjects[0].PF1.X + flyX;
            _LastY = obj.SubObjects[0].PF1.Y + flyY;

            // 1. 그룹의 전체 길이 계산 (비례식 적용을 위해 최초 1회 수행)
            double totalLen = 0;
            // The total length is needed before marking because CalculateRampingPower places the
            // falling ramp relative to the end of the whole group.
            foreach (IDrawObject subObj in obj.SubObjects)
            {
                if (subObj is Line line) totalLen += line.Distance;
                else if (subObj is Arc arc) totalLen += arc.Length; // Arc 단독 클래스에도 Length가 구현되어 있음
            }

            double intervalDist = param.ArcRampingInterval;
            // A non-positive interval would also stop currentInterval from growing, so the
            // stepping loops below would never end.
            if (intervalDist <= 0) intervalDist = 0.001; // 0 나누기 방지
            double flyingDist = 0;

            // 2. 파워 및 Ramping 거리(mm) 파싱 (%)
            float laser1Start = laser1Val * (float)param.RampingStartPower / 100f;
            // Ramp powers are percentages of the calibrated working value. For example, a working
            // value of 40 with a start percentage of 50 gives 20.
            float laser1End = laser1Val * (float)param.RampingEndPower / 100f;
            float laser2Start = laser2Val * (float)param.RampingStartPower / 100f;
            float laser2End = laser2Val * (float)param.RampingEndPower / 100f;

            // 3. 순회하며 MarkAbs로 곡선(또는 직선) 궤적 구사
            double traveledDist = 0;
            // The distance left from the last marked point to the end of the previous sub object,
            // carried over so the point spacing continues across sub objects.
            double availDist = 0; // 세부 궤적 잔여 처리용

            foreach (IDrawObject subObj in obj.SubObjects)
            {
                // Sub objects with no length are skipped entirely, and traveledDist does not
                // advance for them.
                double subLen = (subObj is Line l) ? l.Distance : (subObj is Arc a ? a.Length : 0);
                if (subLen <= 0) continue;

                double subStartX, subStartY;
                if (subObj is Line lineObj) { subStartX = lineObj.P1.X; subStartY = lineObj.P1.Y; }
                else if (subObj is Arc arcObj) { subStartX = arcObj.PF1.X; subStartY = arcObj.PF1.Y; }
                else { subStartX = 0; subStartY = 0; }

                // A gap over 0.01 between the last position and this sub object's start breaks the
                // path. Power goes to 0, the head jumps, and the carried remainder is dropped, so
                // spacing restarts from this start point.
                if (Math.Abs(_LastX - (subStartX + flyX)) > 0.01 || Math.Abs(_LastY - (subStartY + flyY)) > 0.01)
                {
                    _Scanner.WriteDA(1, 0.0f, eFunctionType.UICSET);
                    _Scanner.WriteDA(2, 0.0f, eFunctionType.UICSET);
                    _Scanner.JumpAbs(subStartX + flyX, subStartY + flyY, eFunctionType.UICSET_OFF);
                    availDist = 0;
                    _LastX = subStartX + flyX;
                    _LastY = subStartY + flyY;
                }

                // 잔여 구간(availDist)이 남아있다면 남아있는 거리만큼만 우선 처리하도록 보정
                double currentInterval = (availDist == 0) ? intervalDist : (intervalDist - availDist);

                if (subObj is Line lineObj2)
                {
                    // Unit direction of the line. subLen is positive here because zero-length sub
                    // objects were skipped above.
                    double dx = (lineObj2.P2.X - lineObj2.P1.X) / subLen;
                    double dy = (lineObj2.P2.Y - lineObj2.P1.Y) / subLen;

                    // The 1e-6 tolerance lets a point that falls exactly on the end of the sub
                    // object still be marked despite rounding.
                    while (currentInterval <= subLen + 1e-6) // 부동소수점 오차 보정
                    {
                        // s is the distance from the start of the whole group, so the ramp follows
                        // the group length rather than each sub object.
                        double s = traveledDist + currentInterval;
                        float cp1 = CalculateRampingPower((float)s, (float)totalLen,
                                                          (float)param.RampingStartDist, (float)param.RampingEndDist,
                                                          laser1Start, laser1Val, laser1End);

                        float cp2 = CalculateRampingPower((float)s, (float)totalLen,
                                                          (float)param.RampingStartDist, (float)param.RampingEndDist,
                                                          laser2Start, laser2Val, laser2End);

                        // Point at currentInterval along the line from P1, before the offsets are
                        // added.
                        double cx = lineObj2.P1.X + dx * currentInterval;
                        double cy = lineObj2.P1.Y + dy * currentInterval;

                        _Scanner.WriteDA(1, cp1, eFunctionType.UICSET);
                        _Scanner.WriteDA(2, cp2, eFunctionType.UICSET);
                        _Scanner.MarkAbs(cx + flyX, cy + flyY);
                        _LastX = cx + flyX;
                        _LastY = cy + flyY;

                        currentInterval += intervalDist;
                    }
                    // Remainder after the last step. With length 2.5 and interval 1, points fall
                    // at 1 and 2, the loop exits with currentInterval 3, and 2.5 - 2 = 0.5 carries
                    // over.
                    availDist = subLen - (currentInterval - intervalDist);
                }
                else if (subObj is Arc arcObj)
                {
                    // Radius and start angle come from the center and the arc's start point; the
                    // angle is converted to degrees so the sweep can be added in degrees below.
                    double radius = Math.Sqrt(Math.Pow(arcObj.CenterPointF.X - arcObj.PF1.X, 2) + Math.Pow(arcObj.CenterPointF.Y - arcObj.PF1.Y, 2));
                    double startAngle = Math.Atan2(arcObj.PF1.Y - arcObj.CenterPointF.Y, arcObj.PF1.X - arcObj.CenterPointF.X) * 180.0 / Math.PI;

                    while (currentInterval <= subLen + 1e-6)
                    {
                        double s = traveledDist + currentInterval;
                        float cp1 = CalculateRampingPower((float)s, (float)totalLen,
                                                          (float)param.RampingStartDist, (float)param.RampingEndDist,
                                                          laser1Start, laser1Val, laser1End);

                        float cp2 = CalculateRampingPower((float)s, (float)totalLen,
                                                          (float)param.RampingStartDist, (float)param.RampingEndDist,
                                                          laser2Start, laser2Val, laser2End);

                        // 현재 구간 거리(currentInterval)에 해당하는 각도 (호 길이 = 반지름 * 각도)
                        double currentSweep = (currentInterval / radius) * 180.0 / Math.PI;

                        // 방향 보정 (시계방향/반시계방향)
                        if (arcObj.Direction == Arc.eDirection.CLOCK_WISE) currentSweep = -currentSweep;

                        // Example: interval 0.5 on radius 5 sweeps 0.1 rad, about 5.73 degrees,
                        // negated for clockwise arcs; the sum is converted back to radians for Cos
                        // and Sin.
                        double currentAngleRad = (startAngle + currentSweep) * Math.PI / 180.0;
                        double cx = arcObj.CenterPointF.X + radius * Math.Cos(currentAngleRad);
                        double cy = arcObj.CenterPointF.Y + radius * Math.Sin(currentAngleRad);

                        _Scanner.WriteDA(1, cp1, eFunctionType.UICSET);
                        _Scanner.WriteDA(2, cp2, eFunctionType.UICSET);
                        _Scanner.MarkAbs(cx + flyX, cy + flyY);
                        _LastX = cx + flyX;
                        _LastY = cy + flyY;

                        currentInterval += intervalDist;
                    }
                    availDist = subLen - (currentInterval - intervalDist);
                }

                // Advances by the whole sub-object length, so s stays a true distance along the
                // group whatever the carried remainder is.
                traveledDist += subLen;
            }

            // 마지막 잔여 구간 파워 원복 후 마무리
            _Scanner.WriteDA(1, laser1End, eFunctionType.UICSET);
            // The path ends with both channels at their end ramp power.
            _Scanner.WriteDA(2, laser2End, eFunctionType.UICSET);

            return count;
        }

        /// <summary>
        /// Piecewise-linear power over distance s. Below risingLen it rises from startPower to
        /// steadyPower, and beyond totalLen - fallingLen it falls to endPower. In between it
        /// returns steadyPower. The rising zone is checked first, so it wins where the two zones
        /// overlap on a short path.
        /// </summary>
        private float CalculateRampingPower(float s, float totalLen, float risingLen, float fallingLen, float startPower, float steadyPower, float endPower)
        {
            if (s < risingLen)
            {
                // Example: risingLen 2, start 20, steady 40; s = 1 gives ratio 0.5 and power 30.
                float ratio = s / risingLen;
                return startPower + (steadyPower - startPower) * ratio;
            }
            else if (s > (totalLen - fallingLen))
            {
                // Example: totalLen 10, fallingLen 3, steady 40, end 10; s = 8.5 gives ratio 0.5
                // and power 25, and s = 10 gives 10. A negative ratio past the end is clamped, so
                // the result never drops below endPower.
                float ratio = (totalLen - s) / fallingLen;
                if (ratio < 0) ratio = 0;
                return endPower + (steadyPower - endPower) * ratio;
            }
            else
            {
                return steadyPower;
            }
        }

        /// <summary>
        /// Returns the parameter set indexed by the object's ScannerParamNo for each supported
        /// shape, or null for any other type. Callers that read from the result directly need a
        /// supported type.
        /// </summary>
        public ScannerParam getScannerParameter(IDrawObject obj)
        {
            ScannerParam param = null;
            if (obj is Line line)
                param = ScannerCanvasUserCtrl.ScannerParams[line.ScannerParamNo];
            else if (obj is Dot dot)
                param = ScannerCanvasUserCtrl.ScannerParams[dot.ScannerParamNo];
            else if (obj is Spline spline)
                param = ScannerCanvasUserCtrl.ScannerParams[spline.ScannerParamNo];
            else if (obj is SnowMan snow)
                param = ScannerCanvasUserCtrl.ScannerParams[snow.ScannerParamNo];
            else if (obj is Arc arc)
                param = ScannerCanvasUserCtrl.ScannerParams[arc.ScannerParamNo];
            else if (obj is Arc3Point arc3p)
                param = ScannerCanvasUserCtrl.ScannerParams[arc3p.ScannerParamNo];
            else if (obj is ZigZag zigzag)
                param = ScannerCanvasUserCtrl.ScannerParams[zigzag.ScannerParamNo];
            else if (obj is Group group)
                param = ScannerCanvasUserCtrl.ScannerParams[group.ScannerParamNo];
            return param;
        }

        /// <summary>
        /// Writes the object's delays, converts its two channel powers in watts into output values
        /// by laser type, writes those to both output channels, and sets jump and mark speed. The
        /// converted values are returned so the loaders can write them again or scale them for
        /// ramps.
        /// </summary>
        private void SetScannerProcessCondition(ScannerParam param, out float percentLaser1, out float percentLaser2)
        {
            _Scanner.SetLaesrDelay(param.LaserOnDelay, param.LaserOffDelay);    //레이져 딜레이 셋팅  //약간 차이 있음... Gap 
            _Scanner.SetScannerDelay(param.JumpDelay, param.MarkDelay, param.PolygonDelay);    //스캐너 딜레이 셋팅 // Point에서 차이 남
            // With both powers at 0 the ratio is fixed at 100, which avoids 0/0. Otherwise it is
            // the rounded share of channel 1, for example 300 and 100 give round(75) = 75.
            if (param.LaserPower1 == 0 && param.LaserPower2 == 0) // Dry-Run
                _CenterRingRatio = 100;
            else
                _CenterRingRatio = (int)Math.Round((100 * param.LaserPower1) / ((double)param.LaserPower1 + (double)param.LaserPower2), 0);       // Center스팟, Ring스팟의 출력값 입력
            // This laser type drives a single channel. When the ratio is 0, the channel 2 power
            // alone is converted on table 1. Otherwise channel 1 power divided by the ratio times
            // 100 recovers the total, for example 300 / 75 * 100 = 400, which is converted. The
            // result is scaled by 10 and channel 2 is set to 0.
            if (_Laser.Config.TruFiberType == eTruFiberType.TRUFIBERTYPE_S)
            {
                if (_CenterRingRatio == 0) // 만약 Link가 Ring Only일경우
                {
                    percentLaser1 = (float)_LaserPowerCalParam.CalibrateWattToMeasuredVoltage(param.LaserPower2, 1);    //출력값입력 //약간 차이 있음
                    percentLaser1 = percentLaser1 * 10;
                }
                else
                {
                    percentLaser1 = (float)_LaserPowerCalParam.CalibrateWattToMeasuredVoltage(param.LaserPower1 / (double)_CenterRingRatio * 100, 1);  //출력값입력 //약간 차이 있음
                    percentLaser1 = percentLaser1 * 10;
                }
                percentLaser2 = 0;
                Log.D(String.Format($"TruFiber S Models:: Original Power1 : {param.LaserPower1}; Original Power2 : {param.LaserPower2}; Calibrated Percent1 :{percentLaser1:F3}; Calibrated Percent2 :{percentLaser2:F3}; CenterRingRatio :{_CenterRingRatio:F3}"));
            }
            else if (_Laser.Config.TruFiberType == eTruFiberType.TRUFIBERTYPE_P)
            {
                // Each channel is converted on its own calibration table and scaled by 10.
                percentLaser1 = (float)_LaserPowerCalParam.CalibrateWattToMeasuredVoltage(param.LaserPower1, 1) * 10;    //출력값입력 //약간 차이 있음
                percentLaser2 = (float)_LaserPowerCalParam.CalibrateWattToMeasuredVoltage(param.LaserPower2, 2) * 10;
                Log.D(String.Format($"TruFiber P Models:: Original Power1 : {param.LaserPower1}; Original Power2 : {param.LaserPower2}; Calibrated Percent1 :{percentLaser1:F3}; Calibrated Percent2 :{percentLaser2:F3}; CenterRingRatio :{_CenterRingRatio:F3}"));
            }
            else if (_Laser.Config.TruFiberType == eTruFiberType.CALPERCENT_TO_MEASURED_VOLTAGE)
            {
                // Same conversion as the previous type; only the log label differs.
                percentLaser1 = (float)_LaserPowerCalParam.CalibrateWattToMeasuredVoltage(param.LaserPower1, 1) * 10;    //출력값입력 //약간 차이 있음
                percentLaser2 = (float)_LaserPowerCalParam.CalibrateWattToMeasuredVoltage(param.LaserPower2, 2) * 10;
                Log.D(String.Format($"CalPercentToMeasuredVoltage Models:: Original Power1 : {param.LaserPower1}; Original Power2 : {param.LaserPower2}; Calibrated Percent1 :{percentLaser1:F3}; Calibrated Percent2 :{percentLaser2:F3}; CenterRingRatio :{_CenterRingRatio:F3}"));
            }
            else
            {
                // Any other laser type converts both channels to percent, without the factor of
                // 10.
                percentLaser1 = (float)_LaserPowerCalParam.CalibrateWattToPercent(param.LaserPower1, 1);    //출력값입력 //약간 차이 있음
                percentLaser2 = (float)_LaserPowerCalParam.CalibrateWattToPercent(param.LaserPower2, 2);
                Log.D(String.Format($"Normal Models:: Original Power1 : {param.LaserPower1}; Original Power2 : {param.LaserPower2}; Calibrated Percent1 :{percentLaser1:F3}; Calibrated Percent2 :{percentLaser2:F3}; CenterRingRatio :{_CenterRingRatio:F3}"));
            }
                
            // Output values are written immediately, so the next jump or mark uses them unless the
            // caller writes others first.
            _Scanner.WriteDA(1, percentLaser1, eFunctionType.UICSET);  //출력값입력 //약간 차이 있음
            _Scanner.WriteDA(2, percentLaser2, eFunctionType.UICSET);

            // Speeds come last; LoadLineScannerParam may later override the mark speed for zigzag
            // wobble.
            _Scanner.SetJumpSpeed(param.JumpSpeed);
            _Scanner.SetMarkSpeed(param.MarkSpeed);
        }

        /// <summary>
        /// Reads the profile file on every call, picks the profile list at index powerProfileID and
        /// copies only the first parameter entry of each profile into new objects. File.ReadAllText
        /// resolves this relative path against the current working directory and throws if the file
        /// is missing.
        /// </summary>
        private PowerProfilesList ReadPowerProfile(int powerProfileID)
        {
            string paramString;
            paramString = File.ReadAllText(@"PowerProfileTest.json");
            TopRootObject powerProfile = JsonConvert.DeserializeObject<TopRootObject>(paramString);

            PowerProfilesList powerProfilesSorted = new PowerProfilesList();
            // The index is used as given, so it must be within the range of PowerProfilesLists.
            for (int i = 0; i < powerProfile.PowerProfilesLists[powerProfileID].PowerProfiles.Count; i++)
            {
                PowerProfile powerProfileSorted = new PowerProfile();
                powerProfileSorted.PowerProfileParams.Add(new PowerProfileParam());
                powerProfileSorted.PowerProfileParams[0].Copy(powerProfile.PowerProfilesLists[powerProfileID].PowerProfiles[i].PowerProfileParams[0]);
                powerProfilesSorted.PowerProfiles.Add(powerProfileSorted);
            }
            return powerProfilesSorted;
        }

        /// <summary>
        /// Loads one line. It sets the process condition, configures or clears wobble, then marks
        /// in one of these ways: a timed power profile, an RCC power ratio, a start/end ramp, or a
        /// plain mark at working power. It stores the line end as the last position.
        /// </summary>
        private void LoadLineScannerParam(Line obj)
        {
            // On-the-fly offset plus external command offset, added to every absolute coordinate
            // below.
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            Log.I(String.Format($"[Line Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));

            //웨빙 설정부분
            if (param.WobbelEnable)
            {
                // Snowman wobble uses a tilted direction and custom head and body vector tables
                // loaded from the parameter set.
                if (param.SnowManEnable)
                {
                    int wobbleX = 0;
                    int wobbleY = 0;
                    // The tilt is shifted by -90 degrees and scaled to integers. A tilt of 90
                    // gives direction (100, 0), and a tilt of 0 gives (0, -100), because the tiny
                    // cosine truncates to 0.
                    double angleRad = (param.TiltingAngle - 90)* Math.PI / 180.0;

                    wobbleX = (int)(Math.Cos(angleRad) * 100);
                    wobbleY = (int)(Math.Sin(angleRad) * 100);

                    _Scanner.SetWobbelDirection(wobbleX, wobbleY);
                    _Scanner.SetWobbelMode(true, 1, 1, 1, 2);
                    // A zero vector is written before the head vectors, then head vectors with
                    // HeadPeriod and body vectors with BodyPeriod follow in that order.
                    _Scanner.SetWobbelVector(0, 0, 0, 0);

                    List<double> vecX = new List<double>();
                    List<double> vecY = new List<double>();

                    // ScaleXYFactor is truncated to int before the vectors are scaled by it.
                    param.LoadWobbelVectorForHead(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);

                    for (int i = 0; i < vecX.Count; i++)
                    {
                        _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.HeadPeriod, 0);
                    }

                    param.LoadWobbelVectorForBody(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);
                    for (int i = 0; i < vecX.Count; i++)
                    {
                        _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.BodyPeriod, 0);
                    }
                }

                // Zigzag wobble uses no direction and a vector table built from the parameter's
                // zigzag point list.
                if (param.ZigzagWobbelEnable)
                {
                    _Scanner.SetWobbelDirection(0, 0);
                    _Scanner.SetWobbelMode(true, 1, 1, 1, 2);
                    _Scanner.SetWobbelVector(0, 0, 0, 0);

                    List<double> vecX = new List<double>();
                    List<double> vecY = new List<double>();

                    param.CreateWobbelVectorForZigzagPointList();
                    // Overrides the mark speed set by SetScannerProcessCondition; the power
                    // profile path below uses the same speed to turn time into distance.
                    _Scanner.SetMarkSpeed(param.zigzagTotalSpeed);
                    param.LoadZigZagWobbelVector(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);

                    for (int i = 0; i < vecX.Count; i++)
                    {
                        // Periods are read from index i + 1, so m_zigzagPeriod must hold one more
                        // entry than there are vectors.
                        _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.m_zigzagPeriod[i + 1], 0);
                    }
                }

                // Standard wobble parameters are used only when neither custom wobble is active.
                if (!param.SnowManEnable && !param.ZigzagWobbelEnable)
                {
                    _Scanner.SetWobbelMode(param.WobbelEnable, param.WobbelTransversal, param.WobbelLongditudinal, param.WobbelFrequency, (int)param.WobbelShape);
                }

                Log.I(String.Format($"[Line Weld] Item No({obj.No + 1}) " +
                    $"Wobbel Setting : Use({param.WobbelEnable}), " +
                    $"Transversal({param.WobbelTransversal}), " +
                    $"Longitudinal({param.WobbelLongditudinal}), " +
                    $"Frequency({param.WobbelFrequency}), " +
                    $"WobbelShape({param.WobbelShape})"));
            }
            else
            {
                // When wobble is off it is cleared explicitly, since the settings above are only
                // written when wobble is enabled.
                _Scanner.SetWobbelDirection(0, 0);
                _Scanner.SetWobbelVector(0, 0, 0, 0);
                _Scanner.SetWobbelMode(false, 0, 0, 0, 0);
            }

            //기존 마킹파라미터에서 Power Profile 기능을 사용하는 경우
            if (param.UsePowerProfile)
            {
                // Power profile marking. The line is cut into timed segments, each covering a
                // cumulative distance of time x speed x 0.001 from P1. Each segment starts at its
                // start percentage and marks to its end point at its end percentage, and only
                // channel 1 is driven.
                PowerProfilesList powerProfile = ReadPowerProfile(param.PowerProfileID);
                if (powerProfile.PowerProfiles.Count > 0)                          //PowerProfile에 기입된 마킹구간이 있음
                {
                    // Segment power is a percentage of the calibrated channel 1 value, for example
                    // 40 at 50 percent gives 20.
                    float laser1_calc = laser1Val * (float)powerProfile.PowerProfiles[0].PowerProfileParams[0].StartPowerPercent * 0.01f; //LaserPowerTable
                    _Scanner.SetScannerDelay(param.JumpDelay, param.MarkDelay, 0);
                    _Scanner.SetVectorControl(1, 1);
                    // If the head is already within 0.02 of the start, power is set in place with
                    // a zero relative move; otherwise it jumps to the start carrying that power.
                    if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.02 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.02) //현재위치와 오프셋을 반영한 다음 위치가 동일하거나 차이가 0.02 이내이면
                    {
                        _Scanner.SetScannerDelay(0, param.MarkDelay, 0);
                        _Scanner.ParaJumpRel(0, 0, laser1_calc);                    // 함수명은 Jump지만 0, 0으로 지정하기 때문에 전진하면서 지정된 파워로 Marking 수행
                    }
                    else
                    {
                        _Scanner.ParaJumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, laser1_calc);
                    }

                    double time = powerProfile.PowerProfiles[0].PowerProfileParams[0].Time;
                    double markSpeed = param.ZigzagWobbelEnable ? param.zigzagTotalSpeed : param.MarkSpeed;
                    // Example: time 10 and mark speed 500 give 10 x 500 x 0.001 = 5 along the
                    // line.
                    double pfDist = time * markSpeed * 0.001f;

                    // Point at distance pfDist from P1 toward P2, found by scaling the unit
                    // direction.
                    double pfX = pfDist * (obj.P2.X - obj.P1.X) / obj.Distance + obj.P1.X;
                    double pfY = pfDist * (obj.P2.Y - obj.P1.Y) / obj.Distance + obj.P1.Y;

                    laser1_calc = laser1Val * (float)powerProfile.PowerProfiles[0].PowerProfileParams[0].EndPowerPercent * 0.01f; //LaserPowerTable
                    _Scanner.ParaMarkAbs(pfX + offsetX, pfY + offsetY, laser1_calc);

                    if (powerProfile.PowerProfiles.Count > 1)
                    {
                        for (int i = 1; i < powerProfile.PowerProfiles.Count; i++)
                        {
                            time += powerProfile.PowerProfiles[i].PowerProfileParams[0].Time;
                            pfDist = time * markSpeed * 0.001f;
                            // Segments stop once the cumulative distance reaches the line length,
                            // and any further profile entries are ignored.
                            if (pfDist < obj.Distance)
                            {
                                laser1_calc = laser1Val * (float)powerProfile.PowerProfiles[i].PowerProfileParams[0].StartPowerPercent * 0.01f; //LaserPowerTable
                                _Scanner.SetScannerDelay(0, param.MarkDelay, 0);
                                _Scanner.ParaJumpRel(0, 0, laser1_calc);

                                pfX = pfDist * (obj.P2.X - obj.P1.X) / obj.Distance + obj.P1.X;
                                pfY = pfDist * (obj.P2.Y - obj.P1.Y) / obj.Distance + obj.P1.Y;

                                laser1_calc = laser1Val * (float)powerProfile.PowerProfiles[i].PowerProfileParams[0].EndPowerPercent * 0.01f; //LaserPowerTable
                                _Scanner.ParaMarkAbs(pfX + offsetX, pfY + offsetY, laser1_calc);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    // If the profile ends short of the line end, the rest is marked to P2 at the
                    // last segment's end power.
                    if (pfDist < obj.Distance)
                    {
                        _Scanner.ParaMarkAbs(obj.P2.X + offsetX, obj.P2.Y + offsetY, laser1_calc);    //LaserPowerTable 
                    }
                }
                else
                {
                    //현재 Jump 위치와 다를 경우에만 진입한다. (0.02 차이 이내인 경우에는 무시처리)
                    if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.02 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.02)
                    {
                    }
                    else
                    {
                        // A jump is sent only when the start is more than 0.02 away from the last
                        // position.
                        _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET);   //Jump Start Position
                    }
                    _Scanner.WriteDA(1, laser1Val, eFunctionType.UICSET);  //LaserPowerTable
                    _Scanner.WriteDA(2, laser2Val, eFunctionType.UICSET);  //LaserPowerTable
                    _Scanner.MarkAbs(obj.PF2.X + offsetX, obj.PF2.Y + offsetY);
                }

            }
            else
            {
                //현재 Jump 위치와 다를 경우에만 진입한다. (0.02 차이 이내인 경우에는 무시처리)
                if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.02 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.02)
                {
                }
                else
                {
                    // Same tolerance rule: no jump if the head is within 0.02 of the start on both
                    // axes.
                    _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET);   //Jump Start Position
                    Log.I(String.Format($"[Line Weld] Jump ({obj.PF1.X},{obj.PF1.Y})"));
                }

                // For a line with ramping configured and the MadebyRCC flag set, the whole line is
                // marked at one scaled power. Example: a ratio of 0.6 on a working value of 40
                // gives 24.
                if ((param.RampingStartDist > 0 || param.RampingEndDist > 0) && obj.MadebyRCC) // RCC Subpath를 이용할 경우(Dummy부 Front/Back Ramping True 포함)
                {
                    // 경로 기반 거리 비율(PowerRatio)을 직접 사용하여 파워 계산 (0 ~ 1 범위 강제)
                    float powerRatio = obj.RCC_PowerRatio;
                    if (powerRatio < 0f) powerRatio = 0f;
                    else if (powerRatio > 1f) powerRatio = 1f;

                    float currentLaser1Val = laser1Val * powerRatio;
                    float currentLaser2Val = laser2Val * powerRatio;
                    _Scanner.SetVectorControl(1, 0);
                    _Scanner.WriteDA(1, currentLaser1Val, eFunctionType.UICSET);  //LaserPowerTable
                    _Scanner.WriteDA(2, currentLaser2Val, eFunctionType.UICSET);  //LaserPowerTable
                    _Scanner.MarkAbs(obj.PF2.X + offsetX, obj.PF2.Y + offsetY);
                    Log.I(String.Format($"[RCC Subpath Line Weld] Mark(Ramping) ({obj.PF2.X},{obj.PF2.Y})"));
                }
                else if ((param.RampingStartDist > 0 || param.RampingEndDist > 0) && param.RampingEndDist + param.RampingStartDist <= obj.Distance)   //Ramping 조건이고 사이즈가 충분하다면
                {
                    // Start/end ramp. Power is set in place and changed at points RampingStartDist
                    // from P1 and RampingEndDist before P2. On a line of length 10 with distances
                    // 2 and 3, the change points lie at 2 and 7. Only channel 1 is driven here.
                    _Scanner.SetVectorControl(1, 0);
                    _Scanner.SetScannerDelay(param.JumpDelay, param.MarkDelay, 0);
                    double rampingX = 0;
                    double rampingY = 0;
                    if (param.RampingStartDist > 0)         //StartPosition에서 Ramping
                    {
                        // A zero relative move sets the initial ramp power at the start point
                        // before any motion.
                        _Scanner.ParaMarkRel(0, 0, laser1Val * (float)param.RampingStartPower * 0.01f); //초기 파워

                        rampingX = param.RampingStartDist * (obj.P2.X - obj.P1.X) / obj.Distance + obj.P1.X;
                        rampingY = param.RampingStartDist * (obj.P2.Y - obj.P1.Y) / obj.Distance + obj.P1.Y;
                        // Slope mode marks to the ramp point while ending at full power, a gradual
                        // rise. Otherwise the ramp segment is marked at start power and power
                        // steps to full in place.
                        if (param.RampingStartSlopeMode)
                        {
                            _Scanner.ParaMarkAbs(rampingX + offsetX, rampingY + offsetY, laser1Val); //여기서 시작하면 최솟값이 안나옴...
                        }
                        else
                        {
                            _Scanner.ParaMarkAbs(rampingX + offsetX, rampingY + offsetY, laser1Val * (float)param.RampingStartPower * 0.01f); //여기서 시작하면 최솟값이 안나옴...
                            _Scanner.ParaMarkRel(0, 0, laser1Val);
                        }
                    }
                    else
                    {
                        _Scanner.ParaMarkRel(0, 0, laser1Val);      //최대 파워로 설정해서 마킹 //여기서 시작하면 최대값이 안나옴...
                    }

                    if (param.RampingEndDist > 0)           //EndPosition에서 빠질 Ramping
                    {
                        // Point RampingEndDist back from P2 toward P1.
                        rampingX = param.RampingEndDist * (obj.P1.X - obj.P2.X) / obj.Distance + obj.P2.X;
                        rampingY = param.RampingEndDist * (obj.P1.Y - obj.P2.Y) / obj.Distance + obj.P2.Y;
                        _Scanner.ParaMarkAbs(rampingX + offsetX, rampingY + offsetY, laser1Val); //초기 파워에 맞추고 마킹
                        // Slope mode falls to end power while moving to P2. Otherwise power steps
                        // down in place and the last part is marked at end power.
                        if (param.RampingEndSlopeMode)
                            _Scanner.ParaMarkAbs(obj.P2.X + offsetX, obj.P2.Y + offsetY, laser1Val * (float)param.RampingEndPower * 0.01f); //마지막 포인트에 도착하면서 Ramping
                        else
                        {
                            _Scanner.ParaMarkRel(0, 0, laser1Val * (float)param.RampingEndPower * 0.01f); //마지막 포인트에 도착하면서 Ramping
                            _Scanner.ParaMarkAbs(obj.P2.X + offsetX, obj.P2.Y + offsetY, laser1Val * (float)param.RampingEndPower * 0.01f); //마지막 포인트에 도착하면서 Ramping
                        }
                    }
                    else                                    //EndPosition에서 그대로 종료
                    {
                        _Scanner.ParaMarkAbs(obj.P2.X + offsetX, obj.P2.Y + offsetY, laser1Val);
                    }
                    // The polygon delay and vector control that were changed for the ramp are put
                    // back once the line is done.
                    _Scanner.SetScannerDelay(param.JumpDelay, param.MarkDelay, param.PolygonDelay);
                    _Scanner.SetVectorControl(0, 0);
                    Log.I(String.Format($"[Line Weld] Mark(Ramping) ({obj.PF2.X},{obj.PF2.Y})"));
                }
                else
                {
                    // Plain mark: both channels at working power, with vector control switched on
                    // only for this mark.
                    _Scanner.SetVectorControl(1, 0);
                    _Scanner.WriteDA(1, laser1Val, eFunctionType.UICSET);  //LaserPowerTable
                    _Scanner.WriteDA(2, laser2Val, eFunctionType.UICSET);  //LaserPowerTable
                    _Scanner.MarkAbs(obj.PF2.X + offsetX, obj.PF2.Y + offsetY);
                    _Scanner.SetVectorControl(0, 0);
                    Log.I(String.Format($"[Line Weld] Mark(Ramping) ({obj.PF2.X},{obj.PF2.Y})"));
                }
            }

            // The next object's jump check compares against this end point, offsets included.
            _LastX = obj.PF2.X + offsetX;
            _LastY = obj.PF2.Y + offsetY;
            Log.I(String.Format($"[Line Weld] Mark Start/End Point (Start Point : {obj.PF1.X},{obj.PF1.Y}, End Point : {obj.PF2.X},{obj.PF2.Y})"));
        }

        /// <summary>
        /// Marks a single spot. It zeroes both channels and always jumps to the point, with no
        /// tolerance check. It writes working power, restores full delays and fires the laser for
        /// SpotShotTime. The dot position becomes the last position.
        /// </summary>
        private void LoadDotScannerParam(Dot obj)
        {
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            Log.I(String.Format($"[Point Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));

            _Scanner.WriteDA(1, (float)0, eFunctionType.UICSET);  //LaserPowerTable
            _Scanner.WriteDA(2, (float)0, eFunctionType.UICSET);  //LaserPowerTable
            _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET);
            Log.I(String.Format($"[Point Weld] Jump ({obj.PF1.X + offsetX},{obj.PF1.Y + offsetY})"));

            // Mark and polygon delays are set to 0 while power is written and restored before the
            // laser fires.
            _Scanner.SetScannerDelay(param.JumpDelay, 0, 0);    //다른 인라인에서 Delay를 없애주지 않고 활용했었음
            _Scanner.WriteDA(1, laser1Val, eFunctionType.UICSET);  //LaserPowerTable
            _Scanner.WriteDA(2, laser2Val, eFunctionType.UICSET);  //LaserPowerTable
            _Scanner.SetScannerDelay(param.JumpDelay, param.MarkDelay, param.PolygonDelay);
            _Scanner.LaserOnList(param.SpotShotTime);
            Log.I(String.Format($"[Point Weld] Mark ({obj.PF1.X + offsetX},{obj.PF1.Y + offsetY})"));
            _LastX = obj.PF1.X + offsetX;
            _LastY = obj.PF1.Y + offsetY;
        }

        /// <summary>
        /// Marks a spline along its P1 point list, plus its P2 list when SplineTornado is set. The
        /// draw way picks the traversal direction. Wobble is switched off, and every case starts
        /// with a jump, without the tolerance check.
        /// </summary>
        private void LoadSplineScannerParam(Spline obj)
        {
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            _Scanner.SetWobbelMode(false, param.WobbelTransversal, param.WobbelLongditudinal, param.WobbelFrequency, (int)param.WobbelShape);
            Log.I(String.Format($"[Spline Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));

            // Spline 용접 그리기 방식에 따라 분류
            int i = obj.P1.Count;
            // FORWARD and REVERSE both mark P1 from last to first and differ only in P2 order
            // (last to first or first to last). ZIGZAG_FORWARD marks P1 first to last and P2 last
            // to first; ZIGZAG_REVERSE marks both first to last. Index i comes from P1's count but
            // also indexes P2, so P2 needs at least as many points. Other draw ways mark nothing.
            switch (obj.DrawWay)
            {
                case Spline.DrawWayType.FORWARD:
                    _Scanner.JumpAbs(obj.P1[i - 1].X + offsetX, obj.P1[i - 1].Y + offsetY, eFunctionType.UICSET);
                    for (int j = obj.P1.Count - 2; j >= 0; j--)
                    {
                        _Scanner.MarkAbs(obj.P1[j].X + offsetX, obj.P1[j].Y + offsetY);
                    }
                    if (obj.SplineTornado)
                    {
                        _Scanner.JumpAbs(obj.P2[i - 1].X + offsetX, obj.P2[i - 1].Y + offsetY, eFunctionType.UICSET);
                        for (int j = obj.P2.Count - 2; j >= 0; j--)
                        {
                            _Scanner.MarkAbs(obj.P2[j].X + offsetX, obj.P2[j].Y + offsetY);
                        }
                    }
                    break;
                case Spline.DrawWayType.REVERSE:
                    _Scanner.JumpAbs(obj.P1[i - 1].X + offsetX, obj.P1[i - 1].Y + offsetY, eFunctionType.UICSET);
                    for (int j = obj.P1.Count - 2; j >= 0; j--)
                    {
                        _Scanner.MarkAbs(obj.P1[j].X + offsetX, obj.P1[j].Y + offsetY);
                    }
                    if (obj.SplineTornado)
                    {
                        _Scanner.JumpAbs(obj.P2[0].X + offsetX, obj.P2[0].Y + offsetY, eFunctionType.UICSET);
                        for (int j = 1; j < obj.P2.Count; j++)
                        {
                            _Scanner.MarkAbs(obj.P2[j].X + offsetX, obj.P2[j].Y + offsetY);
                        }
                    }
                    break;
                case Spline.DrawWayType.ZIGZAG_FORWARD:
                    _Scanner.JumpAbs(obj.P1[0].X + offsetX, obj.P1[0].Y + offsetY, eFunctionType.UICSET);
                    for (int j = 1; j < obj.P1.Count; j++)
                    {
                        _Scanner.MarkAbs(obj.P1[j].X + offsetX, obj.P1[j].Y + offsetY);
                    }
                    if (obj.SplineTornado)
                    {
                        _Scanner.JumpAbs(obj.P2[i - 1].X + offsetX, obj.P2[i - 1].Y + offsetY, eFunctionType.UICSET);
                        for (int j = obj.P2.Count - 2; j >= 0; j--)
                        {
                            _Scanner.MarkAbs(obj.P2[j].X + offsetX, obj.P2[j].Y + offsetY);
                        }
                    }
                    break;
                case Spline.DrawWayType.ZIGZAG_REVERSE:
                    _Scanner.JumpAbs(obj.P1[0].X + offsetX, obj.P1[0].Y + offsetY, eFunctionType.UICSET);
                    for (int j = 1; j < obj.P1.Count; j++)
                    {
                        _Scanner.MarkAbs(obj.P1[j].X + offsetX, obj.P1[j].Y + offsetY);
                    }
                    if (obj.SplineTornado)
                    {
                        _Scanner.JumpAbs(obj.P2[0].X + offsetX, obj.P2[0].Y + offsetY, eFunctionType.UICSET);
                        for (int j = 1; j < obj.P2.Count; j++)
                        {
                            _Scanner.MarkAbs(obj.P2[j].X + offsetX, obj.P2[j].Y + offsetY);
                        }
                    }
                    break;
            }
            Log.I(String.Format($"[Spline Weld] Draw Way : {obj.DrawWay}, Tornado 사용 : {obj.SplineTornado})"));
            // The last position is taken from PF2 whatever the traversal order was.
            _LastX = obj.PF2.X + offsetX;
            _LastY = obj.PF2.Y + offsetY;
            Log.I(String.Format($"[Spline Weld] Mark Start/End Point (Start Point : {obj.PF1.X},{obj.PF1.Y}, End Point : {obj.PF2.X},{obj.PF2.Y})"));
        }

        /// <summary>
        /// Marks a snowman weld as one wobbled segment from PF1 to PF2. It loads head and body
        /// wobble vectors from the object itself and always jumps to the start first.
        /// </summary>
        private void LoadSnowManScannerParam(SnowMan obj)
        {
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            Log.I(String.Format($"[SnowMan Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));

            // Unlike the snowman wobble in the line and arc loaders, the tilt is used without the
            // -90 degree shift: a tilt of 0 gives direction (100, 0).
            _Scanner.SetWobbelDirection((int)(Math.Cos(obj.TiltingAngle * Math.PI / 180.0) * 100), (int)(Math.Sin(obj.TiltingAngle * Math.PI / 180.0) * 100));
            _Scanner.SetWobbelMode(true, 1, 1, 1, 2);
            _Scanner.SetWobbelVector(0, 0, 0, 0);

            List<double> vec_x = new List<double>();
            List<double> vec_y = new List<double>();

            // Vectors come from the object, not from its parameter set; a zero vector is written
            // first, then head vectors with HeadPeriod and body vectors with BodyPeriod.
            obj.LoadWobbelVectorForHead(ref vec_x, ref vec_y, (int)_Scanner.Config.ScaleXYFactor);
            for (int i = 0; i < vec_x.Count; i++)
            {
                _Scanner.SetWobbelVector(vec_x[i], vec_y[i], (uint)obj.HeadPeriod, 0);
            }

            obj.LoadWobbelVectorForBody(ref vec_x, ref vec_y, (int)_Scanner.Config.ScaleXYFactor);
            for (int i = 0; i < vec_x.Count; i++)
            {
                _Scanner.SetWobbelVector(vec_x[i], vec_y[i], (uint)obj.BodyPeriod, 0);
            }

            _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position
            _Scanner.MarkAbs(obj.PF2.X + offsetX, obj.PF2.Y + offsetY);
            Log.I(String.Format($"[Line Weld] Set Mark StartPoint/EndPoint(SP:{obj.PF1.X},{obj.PF1.Y},EP:{obj.PF2.X},{obj.PF2.Y})"));
        }

        /// <summary>
        /// Marks a center-based arc. It sets the process condition and wobble (standard, off or
        /// snowman), and jumps unless within 0.02 of the start. It then sends the arc either whole,
        /// at an RCC scaled power, or as small sub-arcs with ramped power at both ends. PF2 becomes
        /// the last position.
        /// </summary>
        private void LoadArcScannerParam(Arc obj)
        {
            // Same offset rule as the other loaders; both the center and the start point are
            // shifted by it.
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;
            Log.I(String.Format($"[Arc Weld] Offset Value : {offsetX},{offsetY}"));

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            Log.I(String.Format($"[Arc Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));

            // Both wobble branches end with the same 0.02 start-position check before the arc is
            // drawn.
            if (!param.SnowManEnable)
            {
                if (param.WobbelEnable)
                {
                    _Scanner.SetWobbelDirection(0, 0);
                    _Scanner.SetWobbelMode(param.WobbelEnable, param.WobbelTransversal, param.WobbelLongditudinal, param.WobbelFrequency, (int)param.WobbelShape);

                    Log.I(String.Format($"[Arc Weld] Item No({obj.No + 1}) " +
                        $"Wobbel Setting : Use({param.WobbelEnable}), " +
                        $"Transversal({param.WobbelTransversal}), " +
                        $"Longitudinal({param.WobbelLongditudinal}), " +
                        $"Frequency({param.WobbelFrequency}), " +
                        $"WobbelShape({param.WobbelShape})"));
                }
                else
                {
                    _Scanner.SetWobbelDirection(0, 0);
                    _Scanner.SetWobbelVector(0, 0, 0, 0);
                    _Scanner.SetWobbelMode(false, 0, 0, 0, 0);
                }

                if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.02 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.02) //현재위치와 오프셋을 반영한 다음 위치가 동일하거나 차이가 0.02 이내이면
                {
                }
                else
                {
                    _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position
                    Log.I(String.Format($"[Arc Weld] Jump ({obj.PF1.X},{obj.PF1.Y})"));
                }
            }
            else // Snow Man 진입 시
            {
                int wobbleX = 0;
                int wobbleY = 0;
                // Same snowman direction rule as in LoadLineScannerParam: a tilt of 90 gives (100,
                // 0).
                double angleRad = (param.TiltingAngle - 90) * Math.PI / 180.0;

                wobbleX = (int)(Math.Cos(angleRad) * 100);
                wobbleY = (int)(Math.Sin(angleRad) * 100);

                _Scanner.SetWobbelDirection(wobbleX, wobbleY);
                _Scanner.SetWobbelMode(true, 1, 1, 1, 2);
                _Scanner.SetWobbelVector(0, 0, 0, 0);

                List<double> vecX = new List<double>();
                List<double> vecY = new List<double>();

                param.LoadWobbelVectorForHead(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);

                for (int i = 0; i < vecX.Count; i++)
                {
                    _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.HeadPeriod, 0);
                }

                param.LoadWobbelVectorForBody(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);
                for (int i = 0; i < vecX.Count; i++)
                {
                    _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.BodyPeriod, 0);
                }

                if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.02 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.02) //현재위치와 오프셋을 반영한 다음 위치가 동일하거나 차이가 0.02 이내이면
                {
                }
                else
                {
                    _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position
                    Log.I(String.Format($"[Arc Weld] Jump ({obj.PF1.X},{obj.PF1.Y})"));
                }
            }

            // Radius from center to start point; the sub-arc angle below is derived from it.
            double radius = Math.Sqrt((obj.CenterPointF.X - obj.PF1.X) * (obj.CenterPointF.X - obj.PF1.X) + (obj.CenterPointF.Y - obj.PF1.Y) * (obj.CenterPointF.Y - obj.PF1.Y));
            double arcInterval = param.ArcRampingInterval;
            double ArcAngleUnitDeg = 0;
            if (obj.Direction == Arc.eDirection.COUNTER_CLOCK_WISE)
            {
                // This value is in degrees. It is the sweep that covers one
                // arcInterval of arc length. For example, an interval of 0.5 on radius 5 gives 0.1
                // rad, which is about 5.73 degrees.
                ArcAngleUnitDeg = (arcInterval / radius) * (180 / Math.PI);
            }
            // Clockwise arcs use a negative step; a Direction other than the two handled leaves
            // the step at 0.
            if (obj.Direction == Arc.eDirection.CLOCK_WISE)
            {
                ArcAngleUnitDeg = -((arcInterval / radius) * (180 / Math.PI));
            }

            // With the MadebyRCC flag set and ramping configured, the whole arc is drawn at
            // working power times the clamped ratio, with no stepping.
            if ((param.RampingStartDist > 0 || param.RampingEndDist > 0) && obj.MadebyRCC) // RCC Subpath를 이용할 경우(Dummy부 Front/Back Ramping True 포함)
            {
                float powerRatio = obj.RCC_PowerRatio;
                if (powerRatio < 0f) powerRatio = 0f;
                else if (powerRatio > 1f) powerRatio = 1f;

                float currentLaser1Val = laser1Val * powerRatio;
                float currentLaser2Val = laser2Val * powerRatio;

                _Scanner.WriteDA(1, currentLaser1Val, eFunctionType.UICSET);
                _Scanner.WriteDA(2, currentLaser2Val, eFunctionType.UICSET);
                _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, obj.SweepAngle);
            }
            else if ((param.RampingStartDist > 0 || param.RampingEndDist > 0) && (param.RampingStartDist + param.RampingEndDist) < radius * Math.Abs(obj.SweepAngle) * Math.PI / 180.0)
            {
                // Step counts are floored. Example: distances of 1 and 1 with interval 0.5 give 2
                // start steps and 2 end steps; a 90 degree arc of radius 5 with a 5.73 degree step
                // gives 15 steps in total.
                int rampingStartIndex = (int)(param.RampingStartDist / arcInterval);
                int rampingEndIndex = (int)(param.RampingEndDist / arcInterval);
                int totalIndex = (int)Math.Abs((obj.SweepAngle / ArcAngleUnitDeg));

                // Start ramp power is capped at 100. For example, a working value of 40 at 50
                // percent gives 20.
                float l1_laser = (laser1Val * (float)param.RampingStartPower / (float)100.0) <= 100.0f ? (laser1Val * (float)param.RampingStartPower / (float)100.0f) : 100.0f;
                float l1_laser_temp = 0;

                float l2_laser = (laser2Val * (float)param.RampingStartPower / (float)100.0) <= 100.0f ? (laser2Val * (float)param.RampingStartPower / (float)100.0f) : 100.0f;
                float l2_laser_temp = 0;

                // Step i uses start + (working - start) / n x i. With 20, 40 and n = 2 the steps
                // get 20 and 30, and full power is written after the loop.
                for (int i = 0; i < rampingStartIndex; i++)
                {
                    l1_laser_temp = (((laser1Val - l1_laser) / (float)rampingStartIndex) * (float)i) + l1_laser;
                    l2_laser_temp = (((laser2Val - l2_laser) / (float)rampingStartIndex) * (float)i) + l2_laser;

                    _Scanner.WriteDA(1, l1_laser_temp, eFunctionType.UICSET);
                    _Scanner.WriteDA(2, l2_laser_temp, eFunctionType.UICSET);
                    _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, ArcAngleUnitDeg);
                }
                _Scanner.WriteDA(1, laser1Val, eFunctionType.UICSET);
                _Scanner.WriteDA(2, laser2Val, eFunctionType.UICSET);

                // Middle steps run at the working power written just above.
                for (int i = rampingStartIndex; i < (totalIndex - rampingEndIndex); i++)
                {
                    _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, ArcAngleUnitDeg);
                }

                float l3_laser = (laser1Val * (float)param.RampingEndPower / (float)100.0) <= 100.0f ? (laser1Val * (float)param.RampingEndPower / (float)100.0f) : 100.0f;
                float l3_laser_temp = 0;
                float l4_laser = (laser2Val * (float)param.RampingEndPower / (float)100.0) <= 100.0f ? (laser2Val * (float)param.RampingEndPower / (float)100.0f) : 100.0f;
                float l4_laser_temp = 0;

                // The factor runs from 1 to n, so power moves from near working power down to
                // exactly the end power. With 40, 10 and n = 2 the steps get 25 and 10.
                for (int i = (totalIndex - rampingEndIndex); i < totalIndex; i++)
                {
                    l3_laser_temp = ((l3_laser - laser1Val) / (float)rampingEndIndex) * (float)(i - ((totalIndex - rampingEndIndex) - 1)) + laser1Val;
                    l4_laser_temp = ((l4_laser - laser2Val) / (float)rampingEndIndex) * (float)(i - ((totalIndex - rampingEndIndex) - 1)) + laser2Val;
                    _Scanner.WriteDA(1, l3_laser_temp, eFunctionType.UICSET);
                    _Scanner.WriteDA(2, l4_laser_temp, eFunctionType.UICSET);
                    _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, ArcAngleUnitDeg);
                }
                // Draws what the whole steps left over, so the arc ends at its full sweep.
                // Example: 90 - 15 x 5.7296 leaves about 4.06 degrees.
                double remainSweepAngle = obj.SweepAngle - ((double)totalIndex * ArcAngleUnitDeg);
                _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, remainSweepAngle);
            }
            else
                _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, obj.SweepAngle);

            // The end point plus offsets becomes the reference for the next object's jump check.
            _LastX = obj.PF2.X + offsetX;
            _LastY = obj.PF2.Y + offsetY;
            if (obj.MadebyRCC)
            {
                Log.I(String.Format($"[RCC SubPath Arc Weld] Arc center ({obj.CenterPointF.X},{obj.CenterPointF.Y}), Sweep angle : ({obj.SweepAngle})"));
            }
            else
            {
                Log.I(String.Format($"[Arc Weld] Arc center ({obj.CenterPointF.X},{obj.CenterPointF.Y}), Sweep angle : ({obj.SweepAngle})"));
            }
        }

        /// <summary>
        /// Marks a three-point arc in the same way as LoadArcScannerParam, with a 0.01 start
        /// tolerance. The RCC ratio path is taken only when the ramp distances also fit inside the
        /// arc length; otherwise the whole arc is drawn at the process power.
        /// </summary>
        private void LoadArc3PScannerParam(Arc3Point obj)
        {
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            // The process condition writes working power to both channels, which the plain
            // whole-arc branch at the end relies on.
            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            Log.I(String.Format($"[Arc3P Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));


            if (!param.SnowManEnable) // Snow Man 미사용 시
            {
                if (param.WobbelEnable)
                {
                    _Scanner.SetWobbelDirection(0, 0);
                    _Scanner.SetWobbelMode(param.WobbelEnable, param.WobbelTransversal, param.WobbelLongditudinal, param.WobbelFrequency, (int)param.WobbelShape);

                    Log.I(String.Format($"[Arc3P Weld] Item No({obj.No + 1}) " +
                    $"Wobbel Setting : Use({param.WobbelEnable}), " +
                    $"Transversal({param.WobbelTransversal}), " +
                    $"Longitudinal({param.WobbelLongditudinal}), " +
                    $"Frequency({param.WobbelFrequency}), " +
                    $"WobbelShape({param.WobbelShape})"));
                }
                else
                {
                    _Scanner.SetWobbelDirection(0, 0);
                    _Scanner.SetWobbelVector(0, 0, 0, 0);
                    _Scanner.SetWobbelMode(false, 0, 0, 0, 0);
                }

                _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position

                if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.01 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.01) //현재위치와 오프셋을 반영한 다음 위치가 동일하거나 차이가 0.01 이내이면
                {
                }
                else
                {
                    _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position
                    Log.I(String.Format($"[Arc3P Weld] Jump ({obj.PF1.X},{obj.PF1.Y})"));
                }
            }
            else // Snow Man 사용 시
            {
                int wobbleX = 0;
                int wobbleY = 0;
                double angleRad = (param.TiltingAngle - 90) * Math.PI / 180.0;

                wobbleX = (int)(Math.Cos(angleRad) * 100);
                wobbleY = (int)(Math.Sin(angleRad) * 100);

                _Scanner.SetWobbelDirection(wobbleX, wobbleY);
                _Scanner.SetWobbelMode(true, 1, 1, 1, 2);
                _Scanner.SetWobbelVector(0, 0, 0, 0);

                List<double> vecX = new List<double>();
                List<double> vecY = new List<double>();

                param.LoadWobbelVectorForHead(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);

                for (int i = 0; i < vecX.Count; i++)
                {
                    _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.HeadPeriod, 0);
                }

                param.LoadWobbelVectorForBody(ref vecX, ref vecY, (int)_Scanner.Config.ScaleXYFactor);
                for (int i = 0; i < vecX.Count; i++)
                {
                    _Scanner.SetWobbelVector(vecX[i], vecY[i], (uint)param.BodyPeriod, 0);
                }

                _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position

                if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.01 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.01) //현재위치와 오프셋을 반영한 다음 위치가 동일하거나 차이가 0.01 이내이면
                {
                }
                else
                {
                    _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position
                    Log.I(String.Format($"[Arc3P Weld] Jump ({obj.PF1.X},{obj.PF1.Y})"));
                }
            }

            // Same radius and step-angle rule as for center-based arcs: a step of interval /
            // radius in degrees, negative for clockwise.
            double radius = Math.Sqrt((obj.CenterPointF.X - obj.PF1.X) * (obj.CenterPointF.X - obj.PF1.X) + (obj.CenterPointF.Y - obj.PF1.Y) * (obj.CenterPointF.Y - obj.PF1.Y));
            double arcInterval = param.ArcRampingInterval;
            double ArcAngleUnitDeg = 0;

            if (obj.Direction == Arc3Point.eDirection.COUNTER_CLOCK_WISE)
            {
                ArcAngleUnitDeg = (arcInterval / radius) * (180 / Math.PI);
            }
            if (obj.Direction == Arc3Point.eDirection.CLOCK_WISE)
            {
                ArcAngleUnitDeg = -((arcInterval / radius) * (180 / Math.PI));
            }

            // The ramp condition uses the arc length, radius times the sweep in radians; 5 x 90
            // degrees gives about 7.85.
            if ((param.RampingStartDist > 0 || param.RampingEndDist > 0) && (param.RampingStartDist + param.RampingEndDist) < radius * Math.Abs(obj.SweepAngle) * Math.PI / 180.0)
            {
                if (obj.MadebyRCC) // RCC Subpath를 이용할 경우(Dummy부 Front/Back Ramping True 포함)
                {
                    float powerRatio = obj.RCC_PowerRatio;
                    if (powerRatio < 0f) powerRatio = 0f;
                    else if (powerRatio > 1f) powerRatio = 1f;

                    float currentLaser1Val = laser1Val * powerRatio;
                    float currentLaser2Val = laser2Val * powerRatio;

                    _Scanner.WriteDA(1, currentLaser1Val, eFunctionType.UICSET);
                    _Scanner.WriteDA(2, currentLaser2Val, eFunctionType.UICSET);
                    _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, obj.SweepAngle);
                }
                else
                {
                    // Same floored step counts and linear ramps as in LoadArcScannerParam,
                    // followed by a final partial sub-arc.
                    int rampingStartPoints = (int)(param.RampingStartDist / arcInterval);
                    int rampingEndPoints = (int)(param.RampingEndDist / arcInterval);
                    int totalPoints = (int)Math.Abs((obj.SweepAngle / ArcAngleUnitDeg));

                    float l1_laser = (laser1Val * (float)param.RampingStartPower / (float)100.0) <= 100.0f ? (laser1Val * (float)param.RampingStartPower / (float)100.0f) : 100.0f;
                    float l1_laser_temp = 0;

                    float l2_laser = (laser2Val * (float)param.RampingStartPower / (float)100.0) <= 100.0f ? (laser2Val * (float)param.RampingStartPower / (float)100.0f) : 100.0f;
                    float l2_laser_temp = 0;

                    for (int i = 0; i < rampingStartPoints; i++)
                    {
                        l1_laser_temp = (((laser1Val - l1_laser) / (float)rampingStartPoints) * (float)i) + l1_laser;
                        l2_laser_temp = (((laser2Val - l2_laser) / (float)rampingStartPoints) * (float)i) + l2_laser;
                        _Scanner.WriteDA(1, l1_laser_temp, eFunctionType.UICSET);
                        _Scanner.WriteDA(2, l2_laser_temp, eFunctionType.UICSET);
                        _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, ArcAngleUnitDeg);
                    }
                    _Scanner.WriteDA(1, laser1Val, eFunctionType.UICSET);
                    _Scanner.WriteDA(2, laser2Val, eFunctionType.UICSET);

                    for (int i = rampingStartPoints; i < (totalPoints - rampingEndPoints); i++)
                    {
                        _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, ArcAngleUnitDeg);
                    }

                    float l3_laser = (laser1Val * (float)param.RampingEndPower / (float)100.0) <= 100.0f ? (laser1Val * (float)param.RampingEndPower / (float)100.0f) : 100.0f;
                    float l3_laser_temp = 0;
                    float l4_laser = (laser2Val * (float)param.RampingEndPower / (float)100.0) <= 100.0f ? (laser2Val * (float)param.RampingEndPower / (float)100.0f) : 100.0f;
                    float l4_laser_temp = 0;

                    for (int i = (totalPoints - rampingEndPoints); i < totalPoints; i++)
                    {
                        l3_laser_temp = (((l3_laser - laser1Val) / (float)rampingEndPoints) * (float)(i - ((totalPoints - rampingEndPoints) - 1))) + laser1Val;
                        l4_laser_temp = (((l4_laser - laser2Val) / (float)rampingEndPoints) * (float)(i - ((totalPoints - rampingEndPoints) - 1))) + laser2Val;
                        _Scanner.WriteDA(1, l3_laser_temp, eFunctionType.UICSET);
                        _Scanner.WriteDA(2, l4_laser_temp, eFunctionType.UICSET);
                        _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, ArcAngleUnitDeg);
                    }
                    double remainSweepAngle = obj.SweepAngle - ((double)totalPoints * ArcAngleUnitDeg);
                    _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, remainSweepAngle);
                }
            }
            else
                _Scanner.ArcAbs(obj.CenterPointF.X + offsetX, obj.CenterPointF.Y + offsetY, obj.SweepAngle);

            // PF2 plus offsets becomes the last position for the next object.
            _LastX = obj.PF2.X + offsetX;
            _LastY = obj.PF2.Y + offsetY;
            if (obj.MadebyRCC)
            {
                Log.I(String.Format($"[RCC SubPath Arc3P Weld] Arc center ({obj.CenterPointF.X},{obj.CenterPointF.Y}), Sweep angle : ({obj.SweepAngle})"));
            }
            else
            {
                Log.I(String.Format($"[Arc3P Weld] Arc center ({obj.CenterPointF.X},{obj.CenterPointF.Y}), Sweep angle : ({obj.SweepAngle})"));
            }
        }

        /// <summary>
        /// Marks a zigzag as line and arc pieces. It jumps unless within 0.01 of the start. Each
        /// repeat marks a line to an arc start, draws the arc about its center and marks a line to
        /// the segment end. The last segment end becomes the last position.
        /// </summary>
        private void LoadZigzagScannerParam(ZigZag obj)
        {
            double offsetX = _FlyOffsetX + _ExternalCommandOffset.X;
            double offsetY = _FlyOffsetY + _ExternalCommandOffset.Y;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[obj.ScannerParamNo];
            float laser1Val = 0;
            float laser2Val = 0;

            // Sets delays, speeds and working power once for all segments of the zigzag.
            SetScannerProcessCondition(param, out laser1Val, out laser2Val);
            Log.I(String.Format($"[Zigzag Weld] Weld Condition(No:{param.No + 1}) Setting(" +
                $"LaserOnDelay:{param.LaserOnDelay}," +
                $"LaserOffDelay:{param.LaserOffDelay}," +
                $"JumpDelay:{param.JumpDelay}," +
                $"MarkDelay:{param.MarkDelay}," +
                $"PolygonDelay:{param.PolygonDelay}," +
                $"Power:{param.LaserPower1}," +
                $"JumpSpeed:{param.JumpSpeed}," +
                $"MarkSpeed:{param.MarkSpeed})"));

            if (Math.Abs(_LastX - obj.PF1.X - offsetX) < 0.01 && Math.Abs(_LastY - obj.PF1.Y - offsetY) < 0.01) //현재위치와 오프셋을 반영한 다음 위치가 동일하거나 차이가 0.01 이내이면
            {

            }
            else
            {
                _Scanner.JumpAbs(obj.PF1.X + offsetX, obj.PF1.Y + offsetY, eFunctionType.UICSET); //Jump Start Position
            }

            for (int i = 0; i < obj.ZigZagCount; i++)
            {
                _Scanner.MarkAbs(obj.ArcStartPoints[i].X + offsetX, obj.ArcStartPoints[i].Y + offsetY);

                // Start and end angles of each arc are taken from its center in degrees; the sweep
                // is their difference, folded to at most 180 degrees.
                float startAngle = (float)HitUtil.RadiansToDegrees(HitUtil.LineAngleR(obj.ArcCenterPoints[i], obj.ArcStartPoints[i], 0));
                float endAngle = (float)HitUtil.RadiansToDegrees(HitUtil.LineAngleR(obj.ArcCenterPoints[i], obj.ArcEndPoints[i], 0));
                float sweepAngle = 0;

                // The sign alternates with segment parity and draw direction, so consecutive arcs
                // turn opposite ways.
                if (i % 2 == 0)
                {
                    if (obj.DrawDirection == ZigZag.eDrawDirection.COUNTER_CLOCK_WISE)
                    {
                        sweepAngle = -1 * Math.Abs(startAngle - endAngle);
                        // Example: angles 170 and -170 differ by 340, giving -340, which folds to
                        // (360 - 340) x -1 = -20.
                        if (sweepAngle < -180)
                        {
                            sweepAngle = (360 + sweepAngle) * -1;
                        }
                        _Scanner.ArcAbs(obj.ArcCenterPoints[i].X + offsetX, obj.ArcCenterPoints[i].Y + offsetY, sweepAngle);
                    }
                    else
                    {
                        // Positive sweep for the other turn; a difference of 340 folds to 360 -
                        // 340 = 20.
                        sweepAngle = Math.Abs(startAngle - endAngle);
                        if (sweepAngle > 180)
                        {
                            sweepAngle = 360 - sweepAngle;
                        }
                        _Scanner.ArcAbs(obj.ArcCenterPoints[i].X + offsetX, obj.ArcCenterPoints[i].Y + offsetY, sweepAngle);
                    }
                }
                else
                {
                    if (obj.DrawDirection == ZigZag.eDrawDirection.CLOCK_WISE)
                    {
                        sweepAngle = -1 * Math.Abs(startAngle - endAngle);
                        if (sweepAngle < -180)
                        {
                            sweepAngle = (360 + sweepAngle) * -1;
                        }
                        _Scanner.ArcAbs(obj.ArcCenterPoints[i].X + offsetX, obj.ArcCenterPoints[i].Y + offsetY, sweepAngle);
                    }
                    else
                    {
                        sweepAngle = Math.Abs(startAngle - endAngle);
                        if (sweepAngle > 180)
                        {
                            sweepAngle = 360 - sweepAngle;
                        }
                        _Scanner.ArcAbs(obj.ArcCenterPoints[i].X + offsetX, obj.ArcCenterPoints[i].Y + offsetY, sweepAngle);
                    }
                }
                _Scanner.MarkAbs(obj.LineEndPoints[i].X + offsetX, obj.LineEndPoints[i].Y + offsetY);
            }

            // ZigZagCount must be at least 1, because the last segment end is read by index.
            _LastX = obj.LineEndPoints[obj.ZigZagCount - 1].X + offsetX;
            _LastY = obj.LineEndPoints[obj.ZigZagCount - 1].Y + offsetY;

            Log.I(String.Format($"[Zigzag Weld] Mark Start/End Point (Start Point : {obj.PF1.X},{obj.PF1.Y}, End Point : {obj.PF2.X},{obj.PF2.Y})"));
        }

        /// <summary>
        /// 마킹이 완료된 후 Encoding 시작
        /// </summary>
        private SequenceActionResult MarkingOnTheFlyOff(SequenceContext context, string id, SequenceActionResult param)
        {
            // Does nothing unless on-the-fly marking is enabled. Rotate mode first turns every
            // selected object back by 15 degrees; X mode needs no geometry change. Both modes then
            // return to the parking position, store encoder 0x01 and restart the timer.
            if (_Scanner.Config.UseMarkingOnTheFly)
            {
                if (_Scanner.Config.OnTheFlyCoordinate == eOntheFlyCoordinate.X)
                {
                }
                else if (_Scanner.Config.OnTheFlyCoordinate == eOntheFlyCoordinate.ROTATE)
                {
                    // Undoes the rotation applied in MarkingOnTheFlyOn, so the drawing objects
                    // return to their stored positions.
                    foreach (IDrawObject obj in _InitParam.SelectedDrawObjectList)
                    {
                        obj.Rotate(-ROTATION_DEGREE, new UnitPoint(_Scanner.Config.MarkingOnTheFlyRotateCenterX, _Scanner.Config.MarkingOnTheFlyRotateCenterY));
                    }
                }

                _Scanner.Fly_Return(_Scanner.Config.MarkingOntheFlyParkingPositionX, _Scanner.Config.MarkingOntheFlyParkingPositionY);

                _Scanner.StoreEncoder(0x01);
                _Scanner.SaveAndRestartTimer();
            }
            return SequenceAction.Ok();
        }

        /// <summary>
        /// When record signals are enabled, restarts the timer and sends the same signal types as
        /// RecordSignalOn with period 0.
        /// </summary>
        private SequenceActionResult RecordSignalOff(SequenceContext context, string id, SequenceActionResult param)
        {
            if (_Scanner.Config.UseRecordSignal)
            {
                _Scanner.SaveAndRestartTimer();
                _Scanner.SetTrigger((uint)0, _Scanner.Config.RecordSignalType1, _Scanner.Config.RecordSignalType2,
                                        _Scanner.Config.RecordSignalType3, _Scanner.Config.RecordSignalType4);
            }

            return SequenceAction.Ok();
        }

        private SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
        {
            // Reached only through the main path, so the flag is true only when every step before
            // it returned.
            context.PutValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, true);
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Only writes a debug log; it sends no command.
        /// </summary>
        private SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D("UploadWeldingList Sequence WriteCompletionPLCBit");
            return SequenceAction.Ok();
        }

        /// <summary>
        /// Last step on both paths. It ends the scanner list, logs the run time and copies the
        /// stored result flag into the shared result, raising alarm 201200 when the flag is false.
        /// The shared result is returned through Ok.
        /// </summary>
        private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // The list is closed before the result is read, so the scanner ends in the same state
            // on success and on failure.
            RestoreDeviceStatus();

            Log.I("UploadWeldingList Complete");

            _UploadSpanTime = DateTime.Now.Subtract(_UploadstartTime);
            Log.D($"[SeqUploadWeldingList] UploadWeldingList Complete Time : {_UploadSpanTime.TotalMilliseconds}");
            bool res;
            context.TryGetValue<bool>(ContextKey.KEY_SEQUENCE_RESULT, out res);

            result.Success = res;
            if (!res)
            {
                AlarmManager.Alarm(201200, true, true);
            }
            Log.D("UploadWeldingList Sequence Complete");
            return SequenceAction.Ok(result);
        }

        /// <summary>
        /// Zeroes both channels and ends the list only when the list was started, matching the
        /// IncludeListStartEnd check in InitializeDeviceStatus; the log line is written in every
        /// case.
        /// </summary>
        private bool RestoreDeviceStatus()
        {
            if (_InitParam.IncludeListStartEnd)
            {
                _Scanner.WriteDA(1, 0, eFunctionType.UICSET);
                _Scanner.WriteDA(2, 0, eFunctionType.UICSET);
                _Scanner.SetEndList();
            }
            Log.I(String.Format($"SetEndList"));

            return true;
        }

        /// <summary>
        /// Only writes a log line.
        /// </summary>
        private void OnForceError(SequenceContext arg1, string arg2)
        {
            Log.I("SequenceAction Ok : OnForceError");
        }

        /// <summary>
        /// Only writes a log line.
        /// </summary>
        private void OnStopped(SequenceContext obj)
        {
            Log.I("SequenceAction Ok : OnStopped");
        }
    }
}
