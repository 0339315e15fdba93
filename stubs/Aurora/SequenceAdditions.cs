// Stand-in for the host framework's sequence result codes the module's sequence helpers return (Aurora.Api.ResultString):
// beside SequenceErrorCode's cancel (-1000) and retry timeout (-4000), the code of a wait ended by an alarm.
namespace Aurora.Api
{
    public enum ResultString
    {
        AlarmOccured = -2000,
    }
}
