/*
 * Static, process-wide equipment state: an environment stored by Init, an RMS flag, a boot flag, a
 * lazily created WeldingData, and the equipment status and working position. Both setters return
 * early when the value is unchanged, so their events go out only on real changes.
 */
using Aurora;
using Aurora.Api;
using System.Windows;
using WeldingCommon.Data;

namespace WeldingCommon
{
    public class Status
    {
        public static IAuroraEnvironment AuroraEnv;

        public static bool RMSUse { get; set; } = false;

        public static bool BOOT_COMPLETED = false;

        private static WeldingData ProcessingWeldingData;

        /// <summary>
        /// Stores the environment that the status events and the welding data use.
        /// </summary>
        public static void Init(IAuroraEnvironment env)
        {
            AuroraEnv = env;
        }

        /// <summary>
        /// The ??= operator creates the WeldingData on the first call and returns that same
        /// instance on every later call.
        /// </summary>
        public static WeldingData GetProcessingWeldingData() { return ProcessingWeldingData ??= new WeldingData(); }

        #region Equipment Status
        public static eEqpStatus EquipmentStatus { get; private set; }

        public static void SetStatus(eEqpStatus status)
        {
            // The first call to set the enum's default value publishes nothing, because the
            // property already holds that default.
            if (EquipmentStatus == status)
                return;

            EquipmentStatus = status;
            // Unlike the working-position setter, this call has no null checks, so it needs an
            // environment.
            AuroraEnv.EventPublisher.Publish(new EventMessage("Status", CommonEventIds.EVENT_EQUIPMENT_STATUS_CHANGE, status));
        }
        #endregion
        #region WorkingPosition
        /// <summary>
        /// Private, so the only way to change it is SetWorkingPosition, which keeps its change
        /// event in step.
        /// </summary>
        private static eWorkingPosition WorkingPos { get; set; }

        public static void SetWorkingPosition(eWorkingPosition workingPos)
        {
            if (WorkingPos == workingPos) return;
            WorkingPos = workingPos;

            // When no environment or publisher is present, the position still updates but no event
            // goes out. The message has an empty source and no payload, so the new value must be
            // read through GetWorkingPosition.
            AuroraEnv?.EventPublisher?.Publish(new EventMessage("", EquipEvent.WORKING_POS_UPDATED, null));
        }

        public static eWorkingPosition GetWorkingPosition()
        {
            return WorkingPos;
        }
        #endregion
    }
}
