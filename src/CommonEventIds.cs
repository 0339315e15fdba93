/*
 * String identifiers for events sent through the event publisher. Status publishes
 * EVENT_EQUIPMENT_STATUS_CHANGE with the new eEqpStatus as payload whenever the equipment status
 * actually changes.
 */
namespace WeldingCommon
{
    public class CommonEventIds
    {
        public const string EVENT_EQUIPMENT_STATUS_CHANGE = "EventEquipmentStatusChange";
        public const string EVENT_AUTO_RUN_START_REQUEST = "EventAutoRunStartRequest";
        public const string EVENT_AUTO_RUN_STOP_REQUEST = "EventAutoRunStopRequest";
        public const string EVENT_RMS_PARAMETER_READ_REQUEST = "EventRmsParameterReadRequest";
        public const string EVENT_RMS_RECIPE_CHECK_REQUEST = "EventRmsRecipeCheckRequest";
        public const string EVENT_RMS_ACTIVATED_RECIPE_CHANGE_REQUEST = "EventRmsActivatedRecipeChangeRequest";
        /// <summary>
        /// Its value matches the field name in upper snake form, not the PascalCase form of the
        /// other values, so any comparison must use this exact string.
        /// </summary>
        public const string EVENT_UPDATE_AUTURUN_STATE = "EVENT_UPDATE_AUTURUN_STATE";
        public const string EVENT_RESET_ALL_ALARMS_REQUEST = "EventResetAllAlarmsRequest";
        public const string EVENT_CHANGE_DOOR_LOCK = "EventChangeDoorLock";
        public const string EVENT_CHANGE_RECIPE_INFO= "EventChangeRecipeInfo";
        public const string EVENT_AUTO_RUN_UPDATE_PAGENUM = "EventAutoRunUpdatePageNum";
    }
}
