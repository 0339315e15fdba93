/*
 * Builds a step sequence that laser-marks a grid of cross-shaped marks centred on the origin.
 * Sequence_Enter reads the init parameters, gets the scanner and computes every grid point. The
 * decision step then sets up the scanner and opens a command list, and the download step fills
 * that list with strokes. Later steps run the list, poll until the scanner is idle and store
 * success in the context. Complete ends both branches, restores scanner state and returns the
 * result. All steps share the fields set in Sequence_Enter, so they must run in the built order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Aurora.Api;
using AuroraLaserScanner;
using WeldingCommon.Alarm;

namespace WeldingCommon.Sequences
{

    public class SeqMarkGrid
    {
        /// <summary>
        /// Node ids: CheckInitCondition returns one of these strings to choose its successor, so
        /// each must stay distinct and match a registered node.
        /// </summary>
        private const string SEQ_ENTER = "[SeqMarkGrid] SEQ_ENTER";
        private const string SEQ_CHECK_INIT_CONDITION = "[SeqMarkGrid] Check Init Condition";
        private const string SEQ_DOWNLOAD_MARKING_GRID_LIST = "[SeqMarkGrid] Download Marking GridList";
        private const string SEQ_EXCUTE_SCANNER = "[SeqMarkGrid] Excute Scanner";
        private const string SEQ_WAIT_SCANNER_TASK_COMPLETE = "[SeqMarkGrid] Wait Scanner Task Complete";
        private const string SEQ_SAVE_RESULT_DATA = "[SeqMarkGrid] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT = "[SeqMarkGrid] Write Completion PLC Bit";
        private const string SEQ_COMPLETE = "[SeqMarkGrid] SEQ_COMPLETE";

        private static readonly Logger Log = new Logger(nameof(SeqMarkGrid));
        private SeqMarkGrid_InitParam _InitParam;

        private Scanner _Scanner;
        WeldingCommon.Settings.SystemParameter _SystemParameter;
        /// <summary>
        /// The same list number is used to open the list in InitializeDeviceStatus and to run it in
        /// ExcuteScanner, so both uses must match.
        /// </summary>
        private eListNo _MarkingGridScannerListNo;

        double _JumpSpeed;
        /// <summary>
        /// Filled once by InitSequenceVariable and walked in order by DownloadMarkingGridList.
        /// </summary>
        List<PointF> _MarkingPositionList_MM;

        #region Builder
        public SequenceBuilder Builder()
        {
            var builder = new SequenceBuilder(1000, true, LogLevel.Info);

            // add action nodes
            builder.AddAction(SEQ_ENTER, Sequence_Enter);
            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);            
            builder.AddAction(SEQ_DOWNLOAD_MARKING_GRID_LIST, DownloadMarkingGridList);
            builder.AddAction(SEQ_EXCUTE_SCANNER, ExcuteScanner);            
            builder.AddAction(SEQ_WAIT_SCANNER_TASK_COMPLETE, WaitScannerTaskComplete);
            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // flow
            builder.Flows(
                builder.Init > builder[SEQ_ENTER] >
                builder[SEQ_CHECK_INIT_CONDITION] >
                builder[SEQ_DOWNLOAD_MARKING_GRID_LIST] > builder[SEQ_EXCUTE_SCANNER] >
                builder[SEQ_WAIT_SCANNER_TASK_COMPLETE] > builder[SEQ_SAVE_RESULT_DATA] >
                builder[SEQ_WRITE_COMPLETION_PLC_BIT] > builder[SEQ_COMPLETE]);
            // Second route: when CheckInitCondition returns SEQ_COMPLETE, the download, execute
            // and wait steps are skipped and Complete leads to Final.
            builder.Flows(builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_COMPLETE] > builder.Final);

            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);

            return builder;
        }


        #region User sequence methods

        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I("SeqMarkGrid Start", nameof(Sequence_Enter));
            // param.Param must be a SeqMarkGrid_InitParam; the as cast gives null otherwise, and
            // every later read of its properties would fail.
            _InitParam = param.Param as SeqMarkGrid_InitParam;
            _SystemParameter = context.GetSetting<WeldingCommon.Settings.SystemParameter>("SystemParameterTELVINIX");

            // Must run before InitSequenceVariable, which reads the jump speed from the scanner
            // config.
            InitDev(context);
            // 모든 장비가 활성화되어 있는지 확인합니다.
            if (!CheckDeviceReady(context))
            {
                AlarmManager.Alarm(200001, true, true);
                Log.E("The devices are not active.", nameof(Sequence_Enter));
                return null;
            }

            // 현재 시퀀스에서 사용하는 값들을 초기화합니다.
            if (!InitSequenceVariable(context))
            {
                AlarmManager.Alarm(200002, true, true);
                return null;
            }

            return SequenceAction.Ok();
        }

        private bool InitSequenceVariable(SequenceContext context)
        {
            _MarkingGridScannerListNo = eListNo.List2;
            _JumpSpeed = _Scanner.Config.JumpSpeed;
            _MarkingPositionList_MM = new List<PointF>();

            float xPos = 0;
            float yPos = 0;
            for (int columnIndex = 0; columnIndex < _InitParam.ColumnCount; columnIndex++)
            {
                // columnIndex % ColumnCount equals columnIndex here, so X is UnitLength times the
                // offset from the grid centre: 3 columns with UnitLength 10 give -10, 0, 10, and 4
                // columns give -15, -5, 5, 15.
                xPos = _InitParam.UnitLength * (columnIndex % _InitParam.ColumnCount - (_InitParam.ColumnCount - 1) / 2f);
                for (int rowIndex = 0; rowIndex < _InitParam.RowCount; rowIndex++)
                {    
                    // Y uses the same centring over RowCount, so the grid is symmetric about the
                    // origin on both axes.
                    yPos = _InitParam.UnitLength * (rowIndex % _InitParam.RowCount - (_InitParam.RowCount - 1) / 2f);

                    // Points are added column by column, all rows of one column before the next,
                    // which sets the marking order; a zero count leaves the list empty.
                    _MarkingPositionList_MM.Add(new PointF(xPos, yPos));
                }
            }
            return true;
        }

        private void InitDev(SequenceContext context)
        {
            _Scanner = context.GetLaserScanner();
        }
        private bool CheckDeviceReady(SequenceContext context)
        {

            List<string> deviceNames = new List<string>()
            {
                "Scanner"
            };

            bool isReady = true;
            foreach (var deviceName in deviceNames)
            {
                // Any inactive device makes the result false, and the loop still checks the rest.
                if (context.Devices[deviceName].IsActivated == false)
                    isReady = isReady ? false : false;
            }

            return isReady;
        }
        
        /// <summary>
        /// Device setup runs only after the interlock check passes.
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
        /// Runs in the decision step, before DownloadMarkingGridList: SetStartList must come before
        /// the stroke commands so that they go into list 2, and power and speeds are set before any
        /// stroke.
        /// </summary>
        private bool InitializeDeviceStatus()
        {
            _Scanner.SelectCorrectionTable(2);
            _Scanner.SetStartList(_MarkingGridScannerListNo);
            _Scanner.SetLaserTiming(1, 10000000, 10000000);
            _Scanner.SetLaesrDelay(0, 0);
            // MarkPower is narrowed from double to float for DA output 1.
            _Scanner.WriteDA(1, Convert.ToSingle(_InitParam.MarkPower), eFunctionType.FUNCTION_WITH_LASER);
            _Scanner.SetJumpSpeed(_JumpSpeed);
            _Scanner.SetMarkSpeed(_InitParam.MarkSpeed);            
            return true;
        }

        private string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {

            if (CheckCondition() == false)
            {
                AlarmManager.Alarm(200003, true, true);
                Log.E("Condition is not in state to start sequence.", nameof(CheckInitCondition));
                context.PutValue("KEY_SEQUENCE_RESULT_SeqMarkGrid", false);
                return SEQ_COMPLETE;
            }

            // The start time is stored only on the passing branch.
            DateTime seqStartTime = DateTime.Now;
            context.PutValue("KEY_SEQUENCE_START_TIME_SeqMarkGrid", seqStartTime);

            Log.D("DoCrossLaserShot Sequence CheckInitCondition", nameof(CheckInitCondition));
            return SEQ_DOWNLOAD_MARKING_GRID_LIST;
        }
        
        private SequenceActionResult DownloadMarkingGridList(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I("Start List up Marking Grid.", nameof(DownloadMarkingGridList));
            for (int posIndex = 0; posIndex < _MarkingPositionList_MM.Count(); posIndex++)
            {
                // Each point gets a horizontal then a vertical stroke of MarkLength centred on it:
                // for MarkLength 2 at (10, 0), jump to (9, 0), mark to (11, 0), jump to (10, -1),
                // mark to (10, 1).
                _Scanner.JumpAbs(
                    _MarkingPositionList_MM[posIndex].X - (_InitParam.MarkLength * 0.5), _MarkingPositionList_MM[posIndex].Y, eFunctionType.FUNCTION_WITH_LASER);

                _Scanner.MarkAbs(
                    _MarkingPositionList_MM[posIndex].X + (_InitParam.MarkLength * 0.5), _MarkingPositionList_MM[posIndex].Y);

                _Scanner.JumpAbs(
                    _MarkingPositionList_MM[posIndex].X, _MarkingPositionList_MM[posIndex].Y - (_InitParam.MarkLength * 0.5), eFunctionType.FUNCTION_WITH_LASER);

                _Scanner.MarkAbs(
                    _MarkingPositionList_MM[posIndex].X, _MarkingPositionList_MM[posIndex].Y + (_InitParam.MarkLength * 0.5));
            }
            // Closes the list opened by SetStartList; with an empty point list, only this call is
            // made.
            _Scanner.SetEndList();
            return SequenceAction.Ok();
        }
        private SequenceActionResult ExcuteScanner(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I("Marking Start", nameof(ExcuteScanner));
            // Completion is not checked here; WaitScannerTaskComplete does that next.
            _Scanner.ExecuteList(_MarkingGridScannerListNo);
            return SequenceAction.Ok();
        }

        private SequenceActionResult WaitScannerTaskComplete(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.FuncI(MethodBase.GetCurrentMethod().Name);
            // WeldLinesTaskTimeOut is multiplied by 1000 before it is passed, so a setting of 30
            // becomes 30000.
            int retValue = context.RetryUntilSuccess(CheckScannerTaskComplete, _SystemParameter.WeldLinesTaskTimeOut * 1000, 100, true);
            // Only RetryTimeout raises the alarm; any other return value is treated as done.
            if (retValue == (int)SequenceErrorCode.RetryTimeout)
            {
                AlarmManager.Alarm(200004, true, true);
                Log.FuncE("Time Over excuteList");
                return null;
            }

            return SequenceAction.Ok();
        }

        private bool CheckScannerTaskComplete()
        {
            if (_Scanner.GetBusyStatus())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
        {
            // Reached only after the wait succeeded; the failing check branch writes false under
            // the same key.
            context.PutValue("KEY_SEQUENCE_RESULT_SeqMarkGrid", true);
            return SequenceAction.Ok();
        }
        private SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D("MarkGrid Sequence WriteCompletionPLCBit", nameof(WriteCompletionPLCBit));
            return SequenceAction.Ok();
        }

        private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // Runs on both branches, including when the check failed and no list was executed.
            RestoreDeviceStatus();
            Log.I("MarkGrid Complete", nameof(Complete));
            // If the key is missing, isSuccess stays false and the failure alarm is raised.
            context.TryGetValue("KEY_SEQUENCE_RESULT_SeqMarkGrid", out bool isSuccess);
            SeqMarkGrid_OutParam seqOutParam = new SeqMarkGrid_OutParam()
            {
                Success = isSuccess
            };
            if (isSuccess == false)
            {
                AlarmManager.Alarm(200000, true, true);
            }
            Log.D("MarkGrid Sequence Complete", nameof(Complete));
            return SequenceAction.Ok(seqOutParam);
        }
        private bool RestoreDeviceStatus()
        {
            // Undoes InitializeDeviceStatus: correction table back to 1, output 1 to zero, beam to
            // the origin; speeds and laser timing keep the values set for marking.
            _Scanner.SelectCorrectionTable(1);
            _Scanner.WriteDA(1, 0, eFunctionType.NORMAL);
            _Scanner.JumpAbs(0, 0, eFunctionType.NORMAL);
            return true;
        }


        private void OnForceError(SequenceContext arg1, string arg2)
        {
            // Stops the running list first, then zeroes output 1 and parks the beam; unlike
            // RestoreDeviceStatus, the correction table is not switched back.
            _Scanner.StopExecution();
            _Scanner.WriteDA(1, 0, eFunctionType.NORMAL);
            _Scanner.JumpAbs(0, 0, eFunctionType.NORMAL);
            Log.E("MarkGrid Sequence is stopped", nameof(OnForceError));
        }

        private void OnStopped(SequenceContext obj)
        {
            _Scanner.StopExecution();
            _Scanner.WriteDA(1, 0, eFunctionType.NORMAL);
            _Scanner.JumpAbs(0, 0, eFunctionType.NORMAL);
            Log.E("MarkGrid Sequence is stopped", nameof(OnStopped));
        }
        #endregion
        #endregion

        #region ContextKeys
        /// <summary>
        /// The same key strings are written as literals in PutValue and TryGetValue, so renaming a
        /// key means changing both places.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_SeqMarkGrid";
            public const string KEY_SEQUENCE_START_TIME = "KEY_SEQUENCE_START_TIME_SeqMarkGrid";
        }
        #endregion
    }

    #region SeqMarkGrid structs
    /// <summary>
    /// Grid layout and marking settings read by SeqMarkGrid: counts and UnitLength place the
    /// points, and the mark values drive power, speed and stroke size.
    /// </summary>
    public class SeqMarkGrid_InitParam : InitParam
    {
        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
        public float UnitLength { get; set; }

        public double MarkPower { get; set; }
        public double MarkSpeed { get; set; }
        /// <summary>
        /// Full length of each cross arm; half of it lies on each side of the point.
        /// </summary>
        public double MarkLength { get; set; }
    }

    public class SeqMarkGrid_OutParam : OutParam { }
    #endregion
}
