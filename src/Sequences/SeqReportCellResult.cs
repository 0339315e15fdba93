/*
 * Reports a cell's result through an EDC interface as a fixed chain of steps run by an Aurora
 * SequenceBuilder. Sequence_Enter caches the devices, a settings object and the EDC interface from
 * the init parameter into fields that later steps read, so it has to run first. CheckInitCondition
 * either continues into the read-and-report chain or jumps straight to Complete with a false
 * result. ReadCellResult passes the cell data to ReportCellResult through the context under
 * KEY_CELL_DATA, and ReportCellResult sends it and appends a CSV row. Complete turns the stored
 * result flag into the out parameter and raises an alarm when it is false.
 */
using WeldingCommon.Alarm;
using AuroraPLC;
using System;
using System.Collections.Generic;
using Aurora.Api;

namespace WeldingCommon.Sequences
{
    /// <summary>
    /// <see cref="SeqReportCellResult"/> IS USE IMPLEMENTING A PROCESS OF REPORTING CELL RESULT FROM OPERATING A WELDING PLC
    /// <para/>
    /// <see cref="SeqReportCellResult"/> 는 용접 공정 PLC를 가동하여 CELL RESULT를 보고하는 프로세스를 구현하는데 사용한다.
    /// </summary>
    public class SeqReportCellResult
    {
        /// <summary>
        /// Each step name carries the class name in brackets, so SEQ_ENTER becomes
        /// "[SeqReportCellResult] SEQ_ENTER". These strings are the keys used to register steps and
        /// wire flows in Builder, and CheckInitCondition returns two of them to pick its branch.
        /// </summary>
        [SequenceName] // DO NOT CHANGE THIS NAME
        private const string SEQ_ENTER = "[" + nameof(SeqReportCellResult) + "] SEQ_ENTER";
        private const string SEQ_CHECK_INIT_CONDITION = "[" + nameof(SeqReportCellResult) + "] Check Init Condition";
        private const string SEQ_READ_CELL_RESULT = "[" + nameof(SeqReportCellResult) + "] Read CellResult";
        private const string SEQ_READ_EQUIPMENT_DATA = "[" + nameof(SeqReportCellResult) + "] Read EquipmentData";
        private const string SEQ_REPORT_CELL_RESULT = "[" + nameof(SeqReportCellResult) + "] Report CellResult";
        private const string SEQ_SAVE_RESULT_DATA = "[" + nameof(SeqReportCellResult) + "] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT = "[" + nameof(SeqReportCellResult) + "] Write Completion PLC Bit";
        private const string SEQ_COMPLETE = "[" + nameof(SeqReportCellResult) + "] " + nameof(SEQ_COMPLETE);

        static private readonly Logger Log = new Logger("SeqReportCellResult"); // This Seq Name

        /// <summary>
        /// Context keys end with the class name, so the values this sequence puts into the
        /// SequenceContext use different keys from SeqReceiveCellInfo's, which builds its keys from
        /// the same prefixes.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_" + nameof(SeqReportCellResult);
            public const string KEY_SEQUENCE_START_TIME = "KEY_SEQUENCE_START_TIME_" + nameof(SeqReportCellResult);
            /// <summary>
            /// Holds a string that ReadCellResult writes and ReportCellResult reads.
            /// </summary>
            public const string KEY_CELL_DATA = "KEY_CELL_DATA_" + nameof(SeqReportCellResult);
        }

        /// <summary>
        /// Filled in Sequence_Enter and read by the later steps; a value keeps whatever the
        /// previous run set until Sequence_Enter overwrites it.
        /// </summary>
        private SeqReportCellResult_InitParam _InitParam = null;

        //이 Sequence에 관련된 Device
        private AuroraCellTracker.CellTracker _CellTracker = null;
        private PLCBase _PLC = null;
        private AuroraOCT.OCT _OCT = null;

        // 추가된 컨텍스트
        private Settings.SystemParameter _SystemParameter = null;
        /// <summary>
        /// Comes from the init parameter and is null when none was supplied; ReadCellResult and
        /// ReportCellResult then skip their work but still return Ok.
        /// </summary>
        private RMS.IEDC _EDC = null;



        /// <summary>
        /// Define Sequence
        /// </summary>
        /// <returns></returns>
        public Aurora.Api.SequenceBuilder Builder()
        {
            Aurora.Api.SequenceBuilder builder = new Aurora.Api.SequenceBuilder(maxQueueSize: 1000, concurrency: true, logLevel: LogLevel.Verbose);

            //Define Step
            builder.AddAction(SEQ_ENTER, Sequence_Enter);
            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);
            builder.AddAction(SEQ_READ_CELL_RESULT, ReadCellResult);
            builder.AddAction(SEQ_READ_EQUIPMENT_DATA, ReadEquipmentData);
            builder.AddAction(SEQ_REPORT_CELL_RESULT, ReportCellResult);
            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // The main chain runs in this order; ReadCellResult must come before ReportCellResult
            // because the report step reads the KEY_CELL_DATA value the read step stores.
            builder.Flows(builder.Init > builder[SEQ_ENTER] > builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_READ_CELL_RESULT]
                           > builder[SEQ_READ_EQUIPMENT_DATA] > builder[SEQ_REPORT_CELL_RESULT]
                           > builder[SEQ_SAVE_RESULT_DATA] > builder[SEQ_WRITE_COMPLETION_PLC_BIT] > builder[SEQ_COMPLETE]);
            // Gives the decision step its alternative branch straight to Complete, and makes
            // Complete the step that leads to Final for both paths.
            builder.Flows(builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_COMPLETE] > builder.Final);

            //Define Callback(Optional)
            builder.OnStopped(OnStopped);
            builder.OnForceError(OnForceError);
            return builder;
        }

        /// <summary>
        /// 컨텍스트에서 필요한 값을 생성하고, 시작하기 전 Interlock 등의 Condition을 검사한다.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I("SeqReportCellResult Start", nameof(Sequence_Enter));

            // The "as" cast yields null instead of throwing when Param is another type, and the
            // "?." on the next lines then leaves _EDC null.
            _InitParam = param.Param as SeqReportCellResult_InitParam;

            _SystemParameter = context.GetSetting<Settings.SystemParameter>("SystemParameterTELVINIX");
            _EDC = _InitParam?.EDC_Interface;
            InitDev(context);

            // When a device is inactive, the step raises alarm 201401 and returns null instead of
            // an Ok result.
            if (!CheckDeviceReady(context))
            {
                //device 중 READY 가 되지 않은 device 가 있습니다.
                AlarmManager.Alarm(201401);
                Log.E("The devices are not active.", nameof(Sequence_Enter));

                return null;
            }

            // 시퀀스에 필요한 변수들을 설정합니다.
            // 기타 필요한 초기화 조건을 적용합니다.
            if (!InitSequenceVariable(context))
            {
                //시퀀스에 필요한 변수들을 설정하는데 실패하였습니다.
                AlarmManager.Alarm(201402);
                return null;
            }

            return SequenceAction.Ok(null);
        }

        bool InitSequenceVariable(SequenceContext context)
        {


            return true;
        }

        /// <summary>
        /// 이 Sequence에 관련된 device를 GET 합니다
        /// </summary>
        /// <param name="context"></param>
        void InitDev(SequenceContext context)
        {
            _CellTracker = context.GetCellTracker();
            _PLC = context.GetPLC();
            _OCT = context.GetOCT();
        }

        /// <summary>
        /// 사용해야 하는 device가 모두 READY 되었는지 체크합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        bool CheckDeviceReady(SequenceContext context)
        {
            // These names are looked up as keys in context.Devices.
            List<string> necessary_device = new List<string>() { "CellTracker", "PLC", "OCT" };

            bool isSuccess = true;

            foreach (string device in necessary_device)
            {
                if (!context.Devices[device].IsActivated)
                {
                    // Once any listed device is inactive, isSuccess stays false for the rest of
                    // the loop. For example, with CellTracker and OCT active but PLC inactive, the
                    // method returns false.
                    isSuccess = false && isSuccess;
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// 시퀀스를 시작할 수 있는 여건을 확인합니다.
        /// </summary>
        /// <returns></returns>
        bool CheckCondition()
        {
            // Both checks must pass, and InitializeDeviceStatus runs only after the interlock
            // check succeeds.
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
        /// 시퀀스를 시작할 수 있는 Interlock 상태인지 확인합니다.
        /// </summary>
        /// <returns></returns>
        bool CheckCondition_Interlock()
        {
            return true;
        }

        /// <summary>
        /// 시퀀스가 시작되기 전 문제가 있을 수도 있는 device를 initialize 합니다.
        /// </summary>
        /// <returns></returns>
        bool InitializeDeviceStatus()
        {
            return true;
        }

        /// <summary>
        /// 시작 전 초기 Device ready 및 interlock 상황을 체크합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id"></param>
        /// <param name="branches"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            //# 초기 조건 확인
            //# 기타 인터락 확인 영역
            if (!CheckCondition())
            {
                //Sequence 시작조건이 만족 되지 않습니다.
                AlarmManager.Alarm(201403);
                Log.E("Condition is not in state to start sequence.", nameof(CheckInitCondition));
                // Storing false here is what makes Complete report Success = false and raise alarm
                // 201400.
                context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, false);
                return SEQ_COMPLETE;
            }


            // The local time when the chain starts is kept in the context under
            // KEY_SEQUENCE_START_TIME.
            DateTime dt = DateTime.Now;
            context.PutValue(ContextKey.KEY_SEQUENCE_START_TIME, dt);
            Log.D($"ReportCellResult Sequence CheckInitCondition", nameof(CheckInitCondition));

            return SEQ_READ_CELL_RESULT;
        }


        SequenceActionResult ReadCellResult(SequenceContext context, string id, SequenceActionResult param)
        {
            // A missing EDC only logs a warning. The step still returns Ok, so the chain continues
            // and SaveResultData later records true.
            if( null == _EDC)
            {
                Log.W("EDC is null", nameof(ReadCellResult));
                return SequenceAction.Ok(null);
            }

            // A null from ReadCellResult is stored as an empty string, so ReportCellResult reports
            // "" rather than finding no value.
            context.PutValue(ContextKey.KEY_CELL_DATA, _EDC?.ReadCellResult(context) ?? string.Empty);

            return SequenceAction.Ok(null);
        }
        SequenceActionResult ReadEquipmentData(SequenceContext context, string id, SequenceActionResult param)
        {
            return SequenceAction.Ok(null);
        }
        SequenceActionResult ReportCellResult(SequenceContext context, string id, SequenceActionResult param)
        {
            if (null == _EDC)
            {
                Log.W("EDC is null", nameof(ReportCellResult));
                return SequenceAction.Ok(null);
            }
            // SendData receives path by ref, and the value path holds after that call is the file
            // the CSV row is appended to.
            string path = "";
            context.TryGetValue(ContextKey.KEY_CELL_DATA, out string cellData);
            // TryGetValue leaves cellData null when the key is absent; it is normalised to an
            // empty string before logging and sending.
            cellData = cellData ?? string.Empty;
            Log.I($"Cell Data {cellData}", nameof(ReportCellResult));
            // When SendData returns null, an empty list is used, so GetSaveDataStr always receives
            // a list.
            var strData = _EDC?.SendData(context, cellData, ref path) ?? new List<string>();

            string header;
            string body;
            // The header and body built from the sent data are appended as a row to the CSV at
            // path, with true passed as the last argument.
            _EDC.GetSaveDataStr(out header, out body, strData);
            Utils.ExcelManagementUnit.AppendStringInCSV(path, header, body, true);
            return SequenceAction.Ok(null);
        }



        SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
        {
            // Reached only on the main chain. The condition-failure branch skips this step, so the
            // false stored by CheckInitCondition is what Complete reads on that branch.
            context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, true);

            return SequenceAction.Ok(null);
        }

        SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D($"ReportCellResult Sequence WriteCompletionPLCBit", nameof(WriteCompletionPLCBit));

            return SequenceAction.Ok(null);
        }
        SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // Complete Sequence
            RestoreDeviceStatus();

            Log.I($"ReportCellResult Complete", nameof(Complete));
            // If the key was never stored, TryGetValue leaves result at its default false, so
            // Complete reports failure.
            context.TryGetValue(ContextKey.KEY_SEQUENCE_RESULT, out bool result);

            SeqReportCellResult_OutParam param_ = new SeqReportCellResult_OutParam()
            {
                Success = result
            };

            // Any false result, whether it came from the start condition or from a missing value,
            // raises alarm 201400 while still returning an Ok result that carries the out
            // parameter.
            if (false == result)
            {
                AlarmManager.Alarm(201400);
            }

            Log.D($"ReportCellResult Sequence Complete", nameof(Complete));
            return SequenceAction.Ok(param_);
        }

        /// <summary>
        /// 시퀀스 중간에 문제가 있을 수도 있는 device를 복구 합니다.
        /// </summary>
        /// <returns></returns>
        bool RestoreDeviceStatus()
        {
            return true;
        }

        /// <summary>
        /// Registered in Builder as the force-error callback; it only writes a log entry.
        /// </summary>
        void OnForceError(SequenceContext arg1, string arg2)
        {
            Log.I("SequenceAction Ok : " + nameof(OnForceError), nameof(OnForceError));
        }

        /// <summary>
        /// Registered in Builder as the stop callback; like OnForceError, it only logs.
        /// </summary>
        void OnStopped(SequenceContext obj)
        {
            Log.I("SequenceAction Ok : " + nameof(OnStopped), nameof(OnStopped));
        }

    }

}
