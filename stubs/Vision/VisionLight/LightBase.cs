// Stand-in for the vision framework's light layer (VisionLight.LightBase_Serial/_Socket, eLightResult, LightFactory,
// LightConfig): a light's level and on/off commands are the machine's Impl methods; the factory registers with
// the host the lights the vision setting names, by their class names.
using System;
using Aurora.Api;
using Aurora.Api.Manager;
using VisionCommon;

namespace VisionLight
{
    public enum eLightResult { SUCCESS = 0, FAIL = -1, NOT_ACTIVATED = -2 }

    public class VisionLightConfig : IDeviceConfig
    {
        public string Port { get; set; } = "COM1";
        public string IpAddress { get; set; } = "127.0.0.1";
        public int ChannelCount { get; set; } = 4;
    }

    public abstract class LightBase : Device
    {
        protected LightBase(string deviceId) : base(deviceId) { }

        public VisionLightConfig LightConfig { get; private set; }

        protected override int DoActivate(IDeviceConfig config)
        {
            LightConfig = config as VisionLightConfig ?? new VisionLightConfig();
            return 0;
        }

        protected override int DoDeactivate()
        {
            return 0;
        }

        protected abstract eLightResult SetLevelImpl(int level, int channel);
        protected abstract eLightResult SetOnImpl(int channel);
        protected abstract eLightResult SetOffImpl(int channel);
    }

    public abstract class LightBase_Serial : LightBase
    {
        protected LightBase_Serial(string deviceId) : base(deviceId) { }
    }

    public abstract class LightBase_Socket : LightBase
    {
        protected LightBase_Socket(string deviceId) : base(deviceId) { }
    }

    public static class LightFactory
    {
        /// <summary>Registers each light of the vision setting, created from the class it names.</summary>
        public static void Register(IDeviceRegistry registry)
        {
            foreach (VisionDeviceDef def in VisionSettingManager.VisionSetting.Lights)
            {
                registry.Register(def.DeviceId, () => Create(def), new VisionLightConfig());
            }
        }

        public static LightBase Create(VisionDeviceDef def)
        {
            Type type = TypeFinder.Find(def.ClassName, typeof(LightBase))
                ?? throw new InvalidOperationException($"Light class {def.ClassName} not found");
            return (LightBase)Activator.CreateInstance(type, def.DeviceId);
        }
    }
}
