using Aurora.Api;

namespace WeldingCommon.Views.DoorInterlock
{
    /// <summary>
    /// The door interlock setting page registered under CommonSettingIds.DoorInterlock.
    /// </summary>
    public class DoorInterlockSetting : ISettingItem
    {
        public DoorInterlockSetting()
        {
        }
    }
}
