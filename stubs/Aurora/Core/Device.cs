// Stand-in for the host framework's device base (Aurora.Api.Device, IDeviceConfig, ErrorCode): keeps the id, the
// config and the activation state, calls the subclass's DoActivate/DoDeactivate and tells the host by events.
namespace Aurora.Api
{
    public partial interface IDeviceConfig
    {
    }

    public static partial class ErrorCode
    {
        public const int NONE = 0;
    }

    public abstract partial class Device
    {
        protected Device() { }

        protected Device(string deviceId) { DeviceId = deviceId; }

        protected Device(string deviceId, bool isSimul) : this(deviceId) { IsSimul = isSimul; }

        public string DeviceId { get; set; }

        public bool IsSimul { get; set; }

        public bool AutoActivation { get; set; } = true;

        public IDeviceConfig DeviceConfig { get; set; }

        public IEventPublisher EventPublisher { get; set; }

        public bool IsActivated { get; protected set; }

        public virtual bool IsAutoActivation() => AutoActivation;

        public int Activate()
        {
            if (IsActivated)
                return ErrorCode.NONE;
            int result = DoActivate(DeviceConfig);
            if (result == ErrorCode.NONE)
            {
                IsActivated = true;
                EventPublisher?.Publish(new EventMessage(DeviceId, "AURORA_SYS_DEVICE_ACTIVATED", DeviceId));
            }
            return result;
        }

        public int Deactivate()
        {
            if (!IsActivated)
                return ErrorCode.NONE;
            int result = DoDeactivate();
            IsActivated = false;
            EventPublisher?.Publish(new EventMessage(DeviceId, "AURORA_SYS_DEVICE_DEACTIVATED", DeviceId));
            return result;
        }

        protected virtual int DoActivate(IDeviceConfig config) => ErrorCode.NONE;

        protected virtual int DoDeactivate() => ErrorCode.NONE;
    }
}
