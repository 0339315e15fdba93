/*
 * Declares the equipment mode (Manual 0, Auto 1) and the working positions. UNLOADING_CELL follows
 * MAX, so its value is 10.
 */
namespace WeldingCommon
{
    public enum eEqpStatus
    {
        Manual = 0,
        Auto = 1
    };

    public enum eWorkingPosition
    {
        NONE,
        CHECKING_CONDITION,
        LOADING_CELL,
        UPLOADING_WELD_LIST,
        WAITING_WELD_START,
        EXECUTING_WELD,
        REPORTING_RESULT,
        CHECKING_CYCLE,
        DONE,
        MAX,
        UNLOADING_CELL
    };
}
