/*
 * Extension methods on SequenceContext that fetch devices, services, recipes, settings and models
 * by fixed string keys. They also raise an alarm and build its message, and wrap RetryUntilSuccess
 * so a failed retry becomes an alarm result with the alarm code stored in the context.
 */
using Aurora.Api;
using AuroraCellTracker;
using AuroraChiller;
using AuroraIO;
using AuroraLBAD;
using AuroraLBAD.Services;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraLight;
using AuroraOCT;
using System;
using WeldingCommon.Alarm;
using WeldingCommon.Devices;

namespace WeldingCommon.Sequences
{
    public static class SequenceContextEx
    {
        /// <summary>
        /// Default timeout and poll interval passed to RetryUntilSuccess when the caller gives
        /// none.
        /// </summary>
        const int TIMEOUT = 10000;
        const int INTERVAL = 20;
        #region Devices
        /// <summary>
        /// Device and service getters use as, so an entry of another type comes back as null and
        /// callers must check for it.
        /// </summary>
        public static Scanner GetLaserScanner(this SequenceContext context) => context.Devices["Scanner"] as Scanner;
        /// <summary>
        /// Recipe, setting and model getters use a direct cast instead, which throws
        /// InvalidCastException on a type mismatch.
        /// </summary>
        public static T GetRecipe<T>(this SequenceContext context, string subject) => (T)context.Recipes[subject];
        public static T GetSetting<T>(this SequenceContext context, string subject) => (T)context.Settings[subject];
        public static T GetModel<T>(this SequenceContext context, string modelName, string subject) => (T)context.Models.ModelItem(modelName, subject);
        public static Laser GetLaser(this SequenceContext context) => context.Devices["Laser"] as Laser;
        public static OCT GetOCT(this SequenceContext context) => context.Devices["OCT"] as OCT;
        public static CellTracker GetCellTracker(this SequenceContext context) => context.Devices["CellTracker"] as CellTracker;
        public static PLCController GetPLC(this SequenceContext context) => context.Devices["PLC"] as PLCController;
        public static IODevice GetIOUnit(this SequenceContext context) => context.Devices["IO_Board"] as IODevice;
        public static LBAD GetLBAD(this SequenceContext context) => context.Devices["LBAD"] as LBAD;
        public static StreamLBADClient GetLBADClient(this SequenceContext context) => context.Services["StreamLBADClient"] as StreamLBADClient;
        public static SmcChiller GetChiller(this SequenceContext context) => context.Devices["SmcChiller"] as SmcChiller;
        public static LightDevice GetLight(this SequenceContext context) => context.Devices["Light"] as LightDevice;
        #endregion

        #region Alarm
        /// <summary>
        /// Turns the alarm on, then returns "Alarm Occured &gt;&gt; " plus its description and "
        /// &gt;&gt;" for the caller to show or log.
        /// </summary>
        public static string AlarmAccured(this SequenceContext context, int AlarmCode) 
        {
            context.AlarmService.SetAlarm(AlarmCode, true);

            return "Alarm Occured >> " + context.AlarmService.GetAlarmDescription(AlarmCode).Description + " >>";
        }
        #endregion
        /// <summary>
        /// Both failure paths return ResultString.AlarmOccured. Callers tell them apart by the
        /// "AlarmCode" value stored in the context: the given code after a timeout, and 0 for the
        /// case logged as a cancel. Any other result is passed through unchanged.
        /// </summary>
        public static int RetryUntilFuncResult(this SequenceContext context, Logger log, Func<bool> task, int AlarmCode, int timeout = TIMEOUT, int interval = INTERVAL)
        {
            int Result = context.RetryUntilSuccess(task, timeout, interval);

            if(Result == (int)SequenceErrorCode.RetryTimeout)
            {
                log.FuncE("Alarm Occured >> " + context.AlarmService.GetAlarmDescription(AlarmCode).Description);
                context.PutValue("AlarmCode", AlarmCode);
                return (int)ResultString.AlarmOccured;
            }

            if(Result == -1000)
            {
                log.FuncE("Func Canceled");
                context.PutValue("AlarmCode", 0);
                
                return (int)ResultString.AlarmOccured;
            }

            return Result;
        }
    }
}
