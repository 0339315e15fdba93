// Stand-in for the device plug-ins' common helpers (AuroraDeviceCommon): MicroTimer, a real periodic timer on its own
// thread, and ChangeChecker, which tells when a watched value changed since it was last seen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace AuroraDeviceCommon
{
    public class MicroTimer
    {
        public delegate void TimeoutHandler();

        public event TimeoutHandler OnTimeout;

        private Thread _thread;
        private volatile bool _stop;

        /// <summary>Period between two OnTimeout calls, in microseconds.</summary>
        public long UpdateRateUS { get; set; } = 1000;

        public bool IsRunning => _thread != null && _thread.IsAlive;

        public void Start()
        {
            if (IsRunning)
                return;
            _stop = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "MicroTimer" };
            _thread.Start();
        }

        public void Stop() => _stop = true;

        private void Run()
        {
            var watch = Stopwatch.StartNew();
            long next = UpdateRateUS;
            while (!_stop)
            {
                long nowUs = watch.ElapsedTicks * 1000000 / Stopwatch.Frequency;
                if (nowUs < next)
                {
                    long waitMs = (next - nowUs) / 1000;
                    Thread.Sleep(waitMs > 0 ? (int)waitMs : 0);
                    continue;
                }
                next += Math.Max(1, UpdateRateUS);
                try { OnTimeout?.Invoke(); }
                catch (Exception e) { Console.WriteLine($"MicroTimer: {e.Message}"); }
            }
        }
    }
}

namespace AuroraDeviceCommon.Utils
{
    public static class ChangeChecker
    {
        private static readonly Dictionary<string, bool> _last = new Dictionary<string, bool>();

        /// <summary>True when value differs from the one last seen under key (a key not seen yet counts as false).</summary>
        public static bool IsChangedBoolMonitoring(string key, bool value)
        {
            lock (_last)
            {
                _last.TryGetValue(key, out bool before);
                _last[key] = value;
                return before != value;
            }
        }
    }
}

namespace AuroraDeviceCommon
{
    public static class DeviceConfigExt
    {
        /// <summary>The device's config as the host gave it, or a new default one kept on the device.</summary>
        public static T ConfigOf<T>(this Aurora.Api.Device device) where T : class, Aurora.Api.IDeviceConfig, new()
        {
            if (!(device.DeviceConfig is T config))
                device.DeviceConfig = config = new T();
            return config;
        }

        /// <summary>The data folder the module's settings name (app setting DATA_PATH), or the working folder.</summary>
        public static string DataPath(params string[] parts)
        {
            string root = System.Configuration.ConfigurationManager.AppSettings.Get("DATA_PATH") ?? System.IO.Directory.GetCurrentDirectory();
            return System.IO.Path.Combine(new[] { root }.Concat(parts).ToArray());
        }
    }
}
