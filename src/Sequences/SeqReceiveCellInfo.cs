using WeldingCommon.Alarm;
using System;
using System.Collections.Generic;
using Aurora.Api;

namespace WeldingCommon.Sequences
{
    /// <summary>
    /// <see cref="SeqReceiveCellInfo"/> IS USE IMPLEMENTING A PROCESS OF FETCHING CELLINFO OF PLC TO THE WELDING COMMON SYSTEM IN THE INITIAL STATE BEFORE STARTING THE EQUIPMENT.
    /// <para/>
    /// <see cref="SeqReceiveCellInfo"/> 는 설비를 시작하기 전 초기 상태에서 WeldingCommon System으로 PLC의 CellInfo를 가져오는 프로세스를 구현하는데 사용한다.
    /// </summary>
    public class SeqReceiveCellInfo
    {
        [SequenceName] // DO NOT CHANGE THIS NAME
        private const string SEQ_ENTER = "[" + nameof(SeqReceiveCellInfo) + "] SEQ_ENTER";
        /// <summary>
        /// Step names double as the keys for builder[...] lookups and for Flows, so each string
        /// must stay unique within this sequence.
        /// </summary>
        private const string SEQ_CHECK_INIT_CONDITION = "[" + nameof(SeqReceiveCellInfo) + "] Check Init Condition";
        private const string SEQ_READ_CELL_INFO = "[" + nameof(SeqReceiveCellInfo) + "] Read CellInfo";
        private const string SEQ_ADAPT_CELL_INFO = "[" + nameof(SeqReceiveCellInfo) + "] Adapt CellInfo";
        private const string SEQ_SEND_CELL_INFO_TO_PLC = "[" + nameof(SeqReceiveCellInfo) + "] SendC ellInfo To PLC";
        private const string SEQ_SAVE_RESULT_DATA = "[" + nameof(SeqReceiveCellInfo) + "] Save Result Data";
        private const string SEQ_WRITE_COMPLETION_PLC_BIT = "[" + nameof(SeqReceiveCellInfo) + "] Write Completion PLC Bit";
        private const string SEQ_COMPLETE = "[" + nameof(SeqReceiveCellInfo) + "] " + nameof(SEQ_COMPLETE);


        static private readonly Logger Log = new Logger("SeqReceiveCellInfo"); // This Seq Name

        private static class ContextKey
        {
            /// <summary>
            /// Suffixing the class name keeps these keys apart from other sequences that share one
            /// context.
            /// </summary>
            public const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_" + nameof(SeqReceiveCellInfo);
            public const string KEY_SEQUENCE_START_TIME = "KEY_SEQUENCE_START_TIME_" + nameof(SeqReceiveCellInfo);
        }

        private SeqReceiveCellInfo_InitParam _InitParam = null;

        //이 Sequence에 관련된 Device
        private AuroraCellTracker.CellTracker _CellTracker = null;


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
            builder.AddAction(SEQ_READ_CELL_INFO, ReadCellInfo);
            builder.AddAction(SEQ_ADAPT_CELL_INFO, AdaptCellInfo);
            builder.AddAction(SEQ_SEND_CELL_INFO_TO_PLC, SendCellInfoToPLC);
            builder.AddAction(SEQ_SAVE_RESULT_DATA, SaveResultData);
            builder.AddAction(SEQ_WRITE_COMPLETION_PLC_BIT, WriteCompletionPLCBit);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // Main path; every step only returns Ok(null), so the run reaches SEQ_COMPLETE unless
            // Sequence_Enter stops it by returning null.
            builder.Flows(builder.Init > builder[SEQ_ENTER] > builder[SEQ_CHECK_INIT_CONDITION] > builder[SEQ_READ_CELL_INFO] > builder[SEQ_ADAPT_CELL_INFO]
                         > builder[SEQ_SEND_CELL_INFO_TO_PLC] > builder[SEQ_SAVE_RESULT_DATA] > builder[SEQ_WRITE_COMPLETION_PLC_BIT] > builder[SEQ_COMPLETE]);
            // Early-exit path taken when CheckInitCondition returns SEQ_COMPLETE; SEQ_COMPLETE is
            // the only step wired to Final.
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
            Log.I("SeqReceiveCellInfo Start", nameof(Sequence_Enter));

            // Null when the caller passes no parameter or another type; nothing in this sequence
            // reads it afterwards.
            _InitParam = param.Param as SeqReceiveCellInfo_InitParam;

            InitDev(context);

            // The device check runs after InitDev but looks devices up by name in context.Devices,
            // not through _CellTracker.
            if (!CheckDeviceReady(context))
            {
                //device 중 READY 가 되지 않은 device 가 있습니다.
                AlarmManager.Alarm(201301);
                Log.E("The devices are not active.", nameof(Sequence_Enter));

                // Returning null instead of Ok stops the sequence here, so Complete never runs and
                // raises no alarm 201300.
                return null;
            }

            // 시퀀스에 필요한 변수들을 설정합니다.
            // 기타 필요한 초기화 조건을 적용합니다.
            if (!InitSequenceVariable(context))
            {
                //시퀀스에 필요한 변수들을 설정하는데 실패하였습니다.
                AlarmManager.Alarm(201302);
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
        }

        /// <summary>
        /// 사용해야 하는 device가 모두 READY 되었는지 체크합니다.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        bool CheckDeviceReady(SequenceContext context)
        {
            // These names must match the keys in context.Devices; a missing key makes the indexer
            // fail rather than return false.
            List<string> necessary_device = new List<string>() { "CellTracker" };

            bool isSuccess = true;

            foreach (string device in necessary_device)
            {
                if (!context.Devices[device].IsActivated)
                {
                    // Always false; once any device is inactive the result stays false and the
                    // loop keeps checking the rest.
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
            // Both checks must pass; a false from either sends CheckInitCondition straight to
            // SEQ_COMPLETE.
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
                AlarmManager.Alarm(201303);
                Log.E("Condition is not in state to start sequence.", nameof(CheckInitCondition));
                // Stored so that Complete reports failure and raises alarm 201300 as well as
                // 201303.
                context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, false);
                return SEQ_COMPLETE;
            }


            DateTime dt = DateTime.Now;
            // Kept under this sequence's own key; nothing shown here reads it back.
            context.PutValue(ContextKey.KEY_SEQUENCE_START_TIME, dt);
            Log.D($"ReceiveCellInfo Sequence CheckInitCondition", nameof(CheckInitCondition));

            return SEQ_READ_CELL_INFO;
        }

        /// <summary>
        /// PLC 에서 CellInfo 정보를 받아서 CellTracker 에 정보를 저장한다.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="id"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        SequenceActionResult ReadCellInfo(SequenceContext context, string id, SequenceActionResult param)
        {
            // Must come before AdaptCellInfo, which reads the strings this refreshes on the
            // tracker.
            _CellTracker.ReceiveData();

            return SequenceAction.Ok(null);
        }
        SequenceActionResult AdaptCellInfo(SequenceContext context, string id, SequenceActionResult param)
        {
            AuroraCellTracker.CellInfoStr cellInfo = _CellTracker.GetCellInfoStrings();
            // Writes onto whichever weld record Status reports as in process; if none exists yet,
            // this step fails.
            Status.GetProcessingWeldingData().CellId = cellInfo.CellID;
            Status.GetProcessingWeldingData().LotId = cellInfo.LotID;

            Log.I($"AdaptCellInfo " + $" CellID : {cellInfo.CellID} LotID : {cellInfo.LotID}", nameof(AdaptCellInfo));

            return SequenceAction.Ok(null);
        }
        SequenceActionResult SendCellInfoToPLC(SequenceContext context, string id, SequenceActionResult param)
        {
            return SequenceAction.Ok(null);
        }
        SequenceActionResult SaveResultData(SequenceContext context, string id, SequenceActionResult param)
        {
            // The only place that records success, so any path that skips this step makes Complete
            // report false.
            context.PutValue(ContextKey.KEY_SEQUENCE_RESULT, true);

            return SequenceAction.Ok(null);
        }

        SequenceActionResult WriteCompletionPLCBit(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.D($"ReceiveCellInfo Sequence WriteCompletionPLCBit", nameof(WriteCompletionPLCBit));

            return SequenceAction.Ok(null);
        }
        SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // Complete Sequence
            RestoreDeviceStatus();

            Log.I($"ReceiveCellInfo Complete", nameof(Complete));
            // If no result was stored, TryGetValue leaves result as false, so a missing key counts
            // as failure.
            context.TryGetValue(ContextKey.KEY_SEQUENCE_RESULT, out bool result);

            SeqReceiveCellInfo_OutParam param_ = new SeqReceiveCellInfo_OutParam()
            {
                Success = result
            };

            // Alarm 201300 is the overall-failure alarm, raised on top of any step-specific one.
            if (false == result)
            {
                AlarmManager.Alarm(201300);
            }

            Log.D($"ReceiveCellInfo Sequence Complete", nameof(Complete));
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

        void OnForceError(SequenceContext arg1, string arg2)
        {
            Log.I("SequenceAction Ok : " + nameof(OnForceError), nameof(OnForceError));
        }

        void OnStopped(SequenceContext obj)
        {
            Log.I("SequenceAction Ok : " + nameof(OnStopped), nameof(OnStopped));
        }

    }
}
