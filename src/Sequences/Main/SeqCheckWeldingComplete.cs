/*
 * Runs a PLC handshake after welding. The PC raises its weld-complete bit, then waits up to ten
 * seconds for the PLC to answer with either a weld-complete acknowledge or a page-change request.
 * Builder wires the action and decision delegates into a graph with three paths. If the start
 * condition fails, control goes straight to Complete. On an acknowledge, the PC bit is cleared and
 * the sequence waits for the acknowledge to drop. On a page-change request, the PC bit is cleared,
 * the PLC's page number is stored, and a second set/wait/clear handshake runs on the
 * page-change-complete bit. Sequence_Enter must run first, because it stores the init parameters
 * and the PLC that every later step uses, and Complete packs the _IsComplete field and the stored
 * page number into SeqCheckWeldingComplete_OutParam.
 */
using Aurora.Api;
using System;
using System.Collections.Generic;
using WeldingCommon.Devices;
using WeldingCommon.Settings;
namespace WeldingCommon.Sequences.Main
{
    public class SeqCheckWeldingComplete
    {
        private static readonly Logger Log = new Logger(CommonSequenceIds.SeqExecutePlcBitInterface);  // 아우로라 로거

        /// <summary>
        /// Assigned by InitDev during Sequence_Enter; every bit and word read or write in the later
        /// steps goes through it.
        /// </summary>
        private PLCController _PLC;                             // PLC 정보

        /// <summary>
        /// Cast with `as` from the parameter given to Sequence_Enter, so it is null if that
        /// parameter is of another type; it supplies every PLC address the steps use.
        /// </summary>
        private SeqCheckWeldingComplete_InitParam _InitParam;   // Sequence 초기화 정보를 담는 파라미터 클래스 
        private SeqCheckWeldingComplete_OutParam _OutParam;     // Sequence 완료 시 결과 정보를 담는 파라미터 클래스

        private Settings.SystemParameter _SystemParameter = null;       // 시스템 파라미터


        #region ContextValue Key
        /// <summary>
        /// Each key name ends with the class name, which keeps it distinct from the same key name
        /// used with a different suffix in the shared context.
        /// </summary>
        private static class ContextKey
        {
            public const string KEY_SEQUENCE_IS_COMPLETE = "KEY_SEQUENCE_IS_COMPLETE_" + nameof(SeqCheckWeldingComplete);
            public const string KEY_SEQUENCE_PAGE_NO = "KEY_SEQUENCE_PAGE_NO_" + nameof(SeqCheckWeldingComplete);
        }
        #endregion

        #region Action Const String

        /// <summary>
        /// These strings are both the builder's node names and the values returned by the decision
        /// methods, so a decision must return one of them exactly to pick the next node.
        /// </summary>
        private const string SEQ_ENTER = "[" + nameof(SeqCheckWeldingComplete) + "] " + nameof(SEQ_ENTER);
        private const string SEQ_CHECK_INIT_CONDITION = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Check Init Condition";

        private const string SEQ_SET_PC_WELD_COMPLETE_ON = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Set PC Weld Complete On";
        private const string SEQ_CHECK_PLC_WELDING_COMPLETE = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Check Rewelding Request";

        private const string SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_END = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Set PC Weld Complete Off With End";
        private const string SEQ_GET_PLC_WELD_COMPLETE_ACK_OFF = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Set PLC Weld Complete Ack Off";

        private const string SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_RETRY = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Set PC Weld Complete Off With Retry";
        private const string SEQ_SET_PC_PAGE_CHANGE_COMPLETE_ON = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Set PC Page Change Complete On";
        private const string SEQ_GET_PLC_PAGE_REQ_OFF = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Get PLC Page Request Off";
        private const string SEQ_SET_PC_PAGE_CHANGE_COMPLETE_OFF = "[" + nameof(SeqCheckWeldingComplete) + "] " + "Set PC Page Change Complete Off";

        private const string SEQ_COMPLETE = "[" + nameof(SeqCheckWeldingComplete) + "] " + nameof(SEQ_COMPLETE);

        #endregion

        /// <summary>
        /// Sequence가 빌드될 때 한번만 호출되는 메서드
        /// Sequence 제어할 때 필요한 빌드된 Sequence를 리턴함
        /// </summary>
        /// <returns></returns>
        public SequenceBuilder Builder()
        {
            var builder = new SequenceBuilder(1000, true, LogLevel.Info);


            builder.AddAction(SEQ_ENTER, Sequence_Enter);

            // A decision delegate returns the name of the step to run next instead of an action
            // result.
            builder.AddDecision(SEQ_CHECK_INIT_CONDITION, CheckInitCondition);


            builder.AddAction(SEQ_SET_PC_WELD_COMPLETE_ON, SetPcWeldCompletOn);
            builder.AddDecision(SEQ_CHECK_PLC_WELDING_COMPLETE, CheckPlcWeldingComplete);


            builder.AddAction(SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_END, SetPcWeldCompleteOffWithEnd);
            builder.AddAction(SEQ_GET_PLC_WELD_COMPLETE_ACK_OFF, GetPlcWeldCompleteAckOff);

            builder.AddAction(SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_RETRY, SetPcWeldCompleteOffWithRetry);
            builder.AddAction(SEQ_SET_PC_PAGE_CHANGE_COMPLETE_ON, SetPcPageChangeCompleteOn);
            builder.AddAction(SEQ_GET_PLC_PAGE_REQ_OFF, GetPlcPageRequestOff);
            builder.AddAction(SEQ_SET_PC_PAGE_CHANGE_COMPLETE_OFF, SetPcPageChangeCompleteOff);

            builder.AddAction(SEQ_COMPLETE, Complete);

            // Main path: start, check, raise weld-complete, then wait for the PLC; this flow
            // continues only when the PLC acknowledges.
            builder.Flows(builder.Init
                                > builder[SEQ_ENTER]
                                > builder[SEQ_CHECK_INIT_CONDITION]

                                > builder[SEQ_SET_PC_WELD_COMPLETE_ON]
                                > builder[SEQ_CHECK_PLC_WELDING_COMPLETE]

                                > builder[SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_END]
                                > builder[SEQ_GET_PLC_WELD_COMPLETE_ACK_OFF]
                                > builder[SEQ_COMPLETE]);

            // Start-condition failure path; it is also the only flow that links Complete to Final,
            // so all three paths finish through it.
            builder.Flows(builder[SEQ_CHECK_INIT_CONDITION]
                                > builder[SEQ_COMPLETE]
                                > builder.Final);

            // Page-change path, taken when CheckPlcWeldingComplete returns
            // SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_RETRY.
            builder.Flows(builder[SEQ_CHECK_PLC_WELDING_COMPLETE]
                                > builder[SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_RETRY]
                                > builder[SEQ_SET_PC_PAGE_CHANGE_COMPLETE_ON]
                                > builder[SEQ_GET_PLC_PAGE_REQ_OFF]
                                > builder[SEQ_SET_PC_PAGE_CHANGE_COMPLETE_OFF]
                                > builder[SEQ_COMPLETE]);

            builder.OnForceError(OnForceError);
            builder.OnStopped(OnStopped);

            return builder;
        }

        /// <summary>
        /// Every wait in this sequence passes 10 * 1000 = 10000 to RetryUntilSuccess.
        /// </summary>
        private const int timeoutSeconds = 10; // 10초 고정임.

        #region Sequence Action Delegate 함수


        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {
            Log.I("SeqCheckWeldingComplete Start", "Sequence_Enter");

            _InitParam = param.Param as SeqCheckWeldingComplete_InitParam;

            _SystemParameter = context.GetSetting<Settings.SystemParameter>("SystemParameterTELVINIX");

            InitDev(context);


            // On an inactive device, or on failed variable setup, the action returns null instead
            // of SequenceAction.Ok().
            if (!CheckDeviceReady(context))
            {
                Log.E("The devices are not active.", nameof(Sequence_Enter));
                return null;
            }

            // Resets _IsComplete so the value left by a previous run does not reach this run's
            // result.
            if (!InitSequenceVariable(context))
            {

                return null;
            }


            return SequenceAction.Ok();
        }

        private string CheckInitCondition(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            // On failure the step records "not complete" and jumps straight to Complete, with no
            // PLC write made.
            if (CheckCondition(context) == false)
            {
                Log.E("Condition is not in state to start sequence.", nameof(CheckInitCondition));

                context.PutValue(ContextKey.KEY_SEQUENCE_IS_COMPLETE, false);

                return SEQ_COMPLETE;
            }

            // Defaults the page number to 0, so the acknowledge path, which never reads a page
            // number, reports 0.
            context.PutValue(ContextKey.KEY_SEQUENCE_PAGE_NO, (short)0);

            return SEQ_SET_PC_WELD_COMPLETE_ON;
        }

        SequenceActionResult SetPcWeldCompletOn(SequenceContext context, string id, SequenceActionResult param)
        {

            int writeAddress = _InitParam.WeldingCompleteAddress;

            _PLC.WriteBit((PLCController.eCommonBitOutput)writeAddress, true);

            Log.I($"Set PC Welding Complete On", nameof(SetPcWeldCompletOn));

            return SequenceAction.Ok();
        }

        private string CheckPlcWeldingComplete(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param)
        {
            int completeAckAddress = _InitParam.WeldingCompleteAckAddress;
            int pageChangeRequestAddress = _InitParam.PageChangeRequestAddress;

            // Item2 of the read result is the bit state; the wait ends as soon as either the
            // acknowledge or the page-change request is on.
            Func<bool> checkFunc = () => _PLC.ReadBit((PLCController.eCommonBitInput)completeAckAddress).Item2 ||
                                         _PLC.ReadBit((PLCController.eCommonBitInput)pageChangeRequestAddress).Item2;

            var result = context.RetryUntilSuccess(checkFunc, timeoutSeconds * 1000);

            // On timeout the decision returns null, so no branch is chosen.
            if (result == (int)SequenceErrorCode.RetryTimeout)
            {
                Log.FuncE($"Get PLC Welding Complete or Page Change Request Timeout !", nameof(CheckPlcWeldingComplete));

                return null;
            }

            // The bits are read again after the wait, and the acknowledge is tested first: if both
            // are on, the sequence takes the end path and the page-change request is not handled.
            if (_PLC.ReadBit((PLCController.eCommonBitInput)completeAckAddress).Item2)
            {
                Log.I($"Get PLC Weld Complete Ack On", nameof(CheckPlcWeldingComplete));

                return SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_END;
            }
            else if (_PLC.ReadBit((PLCController.eCommonBitInput)pageChangeRequestAddress).Item2)
            {
                Log.I($"Get PLC Page Change Request On", nameof(CheckPlcWeldingComplete));

                return SEQ_SET_PC_WELD_COMPLETE_OFF_WITH_RETRY;
            }
            else
            {
                // Reached when both bits were off on the re-read, for example if the bit that
                // ended the wait dropped again before this check.
                Log.I($"Unexpected Situation.", nameof(CheckPlcWeldingComplete));

                return null;
            }
        }

        SequenceActionResult SetPcWeldCompleteOffWithEnd(SequenceContext context, string id, SequenceActionResult param)
        {
            int writeAddress = _InitParam.WeldingCompleteAddress;

            _PLC.WriteBit((PLCController.eCommonBitOutput)writeAddress, false);

            Log.I($"Set PC Weld Complete Off For End", nameof(SetPcWeldCompleteOffWithEnd));

            // Marks the weld finished both in the context and in the field that Complete reports.
            context.PutValue(ContextKey.KEY_SEQUENCE_IS_COMPLETE, true);

            _IsComplete = true;

            return SequenceAction.Ok();
        }

        SequenceActionResult GetPlcWeldCompleteAckOff(SequenceContext context, string id, SequenceActionResult param)
        {

            int getAddress = _InitParam.WeldingCompleteAckAddress;

            // Waits for the PLC to drop its acknowledge after the PC bit is cleared, which
            // completes the handshake before the sequence ends.
            Func<bool> checkFunc = () => !_PLC.ReadBit((PLCController.eCommonBitInput)getAddress).Item2;

            var result = context.RetryUntilSuccess(checkFunc, timeoutSeconds * 1000);

            if (result == (int)SequenceErrorCode.RetryTimeout)
            {
                Log.FuncE($"Get PLC Welding Complete ACK Off Timeout !", nameof(GetPlcWeldCompleteAckOff));

                return null;
            }

            Log.I($"Get PLC Weld Complete Ack Off", nameof(GetPlcWeldCompleteAckOff));

            return SequenceAction.Ok();
        }

        SequenceActionResult SetPcWeldCompleteOffWithRetry(SequenceContext context, string id, SequenceActionResult param)
        {
            int writeAddress = _InitParam.WeldingCompleteAddress;

            _PLC.WriteBit((PLCController.eCommonBitOutput)writeAddress, false);

            Log.I($"Set PC Weld Complete Off For End", nameof(SetPcWeldCompleteOffWithRetry));

            // Marks the weld as not finished, so the caller sees a page change instead of a
            // completed weld.
            context.PutValue(ContextKey.KEY_SEQUENCE_IS_COMPLETE, false);

            _IsComplete = false;

            return SequenceAction.Ok();
        }

        SequenceActionResult SetPcPageChangeCompleteOn(SequenceContext context, string id, SequenceActionResult param)
        {
            int pageNoAddress = _InitParam.PageNoAddress;

            // The page number word is read before page-change-complete is raised, while the PLC is
            // still asserting its request.
            short pageNo = _PLC.ReadWord((PLCController.eCommonWordInput)pageNoAddress).Item2;

            context.PutValue(ContextKey.KEY_SEQUENCE_PAGE_NO, pageNo);

            Log.I($"Write Page No & {nameof(_IsComplete)} !", nameof(SetPcPageChangeCompleteOn));

            int writeAddress = _InitParam.PageChangeCompleteAddress;

            _PLC.WriteBit((PLCController.eCommonBitOutput)writeAddress, true);

            Log.I($"Set PC Page Change Complete On", nameof(SetPcPageChangeCompleteOn));

            return SequenceAction.Ok();
        }

        SequenceActionResult GetPlcPageRequestOff(SequenceContext context, string id, SequenceActionResult param)
        {
            int getAddress = _InitParam.PageChangeRequestAddress;

            // Waits for the PLC to drop the page-change request before the PC clears its
            // page-change-complete bit.
            Func<bool> checkFunc = () => !_PLC.ReadBit((PLCController.eCommonBitInput)getAddress).Item2;

            var result = context.RetryUntilSuccess(checkFunc, timeoutSeconds * 1000);

            if (result == (int)SequenceErrorCode.RetryTimeout)
            {
                Log.FuncE($"Get PLC Page Change Request Off Timeout !", nameof(GetPlcPageRequestOff));

                return null;
            }

            Log.I($"Get PLC Page Change Request Off", nameof(GetPlcPageRequestOff));

            return SequenceAction.Ok();
        }

        SequenceActionResult SetPcPageChangeCompleteOff(SequenceContext context, string id, SequenceActionResult param)
        {
            int writeAddress = _InitParam.PageChangeCompleteAddress;

            _PLC.WriteBit((PLCController.eCommonBitOutput)writeAddress, false);

            Log.I($"Set PC Page Change Complete Off", nameof(SetPcPageChangeCompleteOff));

            return SequenceAction.Ok();
        }

        private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // Both values are read from the context, but the result takes IsComplete from the
            // _IsComplete field and PageNo from the context. Success is true on every path that
            // reaches here, including a failed start condition.
            bool isComplete; context.TryGetValue(ContextKey.KEY_SEQUENCE_IS_COMPLETE, out isComplete);
            short pageNo; context.TryGetValue(ContextKey.KEY_SEQUENCE_PAGE_NO, out pageNo);

            var outParam = new WeldingCommon.Sequences.Main.SeqCheckWeldingComplete_OutParam
            {
                Success = true,
                IsComplete = _IsComplete,
                PageNo = pageNo,
            };

            Log.D("CheckWeldingComplete Sequence Complete", nameof(Complete));

            return SequenceAction.Ok(outParam);
        }

        /// <summary>
        /// The stop and forced-error handlers only write a log line.
        /// </summary>
        private void OnStopped(SequenceContext context)
        {
            Log.I("SequenceAction Ok : OnStopped", nameof(OnStopped));
        }

        private void OnForceError(SequenceContext context, string arg2)
        {
            Log.I("SequenceAction Ok : OnForceError", nameof(OnForceError));
        }

        /// <summary>
        /// Set to false by InitSequenceVariable and SetPcWeldCompleteOffWithRetry, and to true by
        /// SetPcWeldCompleteOffWithEnd; Complete copies it into the result.
        /// </summary>
        private bool _IsComplete = false;

        #endregion Sequence Action Delegate 함수

        #region 내부 사용 메서드

        private bool InitSequenceVariable(SequenceContext context)
        {
            _IsComplete = false;

            return true;
        }

        private void InitDev(SequenceContext context)
        {
            _PLC = context.GetPLC();

        }
        private bool CheckDeviceReady(SequenceContext context)
        {

            // Each name is looked up in context.Devices and must be present there.
            var activeCheckDeviceList = new List<string>
            {
                 "PLC"
            };

            bool res = true;

            foreach (var deviceName in activeCheckDeviceList)
            {
                if (!context.Devices[deviceName].IsActivated)
                {
                    // Any inactive device leaves res false, and the loop still visits the
                    // remaining names.
                    res = res ? false : false;
                }
            }

            return res;
        }

        /// <summary>
        /// read 과정이 혹시 시간이 오래 걸리는 경우에는 해당 값 처리할 것.
        /// readBit 등으로 처리하면 됨.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool CheckCondition(SequenceContext context)
        {
            // Both helper checks return true, so CheckCondition always returns true and the
            // start-failure branch is not taken at present.
            if (CheckCondition_Interlock())
            {
                if (InitializeDeviceStatus(context))
                {
                    return true;
                }
            }

            return false;
        }

        private bool InitializeDeviceStatus(SequenceContext context)
        {
            return true;
        }

        private bool CheckCondition_Interlock()
        {
            return true;
        }

        #endregion 내부 사용 메서드
    }
}
