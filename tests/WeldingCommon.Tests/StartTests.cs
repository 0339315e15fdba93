using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Aurora;
using Aurora.Api;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Settings;
using Xunit;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The start HostRun makes, in-process: the machine's setup on the host stand-in's environment, its hooks in
    /// the host's order (the WPF one, RegisterViews, left out), activation, start-up and shutdown.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Start_RegistersWhatTheModuleLooksUp_ActivatesStartsMonitorsAndShutsDown()
        {
            using (var start = new HostStart())
                Start(start.Env, start.Setup);
        }

        private static void Start(AuroraEnvironment env, MachineEquipmentSetup setup)
        {
            Assert.Subset(env.Settings.Ids.ToHashSet(), new[] { CommonSettingIds.SystemParameter, CommonSettingIds.LaserPowerCalParam,
                CommonSettingIds.Sequence, CommonSettingIds.DoorInterlock, CommonSettingIds.RmsDatas, CommonSettingIds.UploadDatas }.ToHashSet());
            string[] deviceIds = { CommonDeviceIds.PLCDevice, CommonDeviceIds.IODevice, CommonDeviceIds.Laser, CommonDeviceIds.LBAD,
                CommonDeviceIds.OCT, CommonDeviceIds.CellTracker, CommonDeviceIds.Scanner, CommonDeviceIds.SmcChiller, CommonDeviceIds.Light };
            Assert.Subset(env.Devices.Entries.Select(e => e.Id).ToHashSet(), deviceIds.ToHashSet());
            Assert.Subset(env.Sequences.Ids.ToHashSet(), new[] { CommonSequenceIds.SeqMarkGrid, CommonSequenceIds.SeqScannerCalibration,
                CommonSequenceIds.SeqUploadWeldingList, CommonSequenceIds.SeqTeachingRun, CommonSequenceIds.SeqScoutNormal,
                CommonSequenceIds.SeqScoutFlyingVision, CommonSequenceIds.SeqReceiveCellInfo, CommonSequenceIds.SeqReportCellResult,
                CommonSequenceIds.SeqCheckWeldingComplete, CommonSequenceIds.PLCMonitor, CommonSequenceIds.AlarmMonitor }.ToHashSet());

            // The vision camera stops at its MIL licence check, which no key passes here.
            Assert.All(deviceIds, id => Assert.True(env.DeviceManager[id].IsActivated, id));

            // OnStartUp runs on the host's UI thread, which has a dispatcher. Its event log subscribes on WPF's
            // dispatcher scheduler, which Mono lacks: what that async part throws goes to the host's context, as in HostRun.
            _ = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var ui = new HostUiContext();
            SynchronizationContext test = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                setup.OnStartUp();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(test);
            }
            Assert.All(ui.Thrown, e => Assert.IsType<NotImplementedException>(e));
            Assert.True(Status.BOOT_COMPLETED);
            Assert.Equal(SequenceRunState.Run, env.SequenceEntry[CommonSequenceIds.PLCMonitor].RunState);
            Assert.Equal(SequenceRunState.Run, env.SequenceEntry[CommonSequenceIds.AlarmMonitor].RunState);

            setup.OnShutDown();
            Assert.True(env.Sequences.Get(CommonSequenceIds.PLCMonitor).Wait(5000));
            Assert.True(env.Sequences.Get(CommonSequenceIds.AlarmMonitor).Wait(5000));
            Assert.All(env.DeviceManager.GetDevices(), d => Assert.False(d.IsActivated, d.DeviceId));
        }

        /// <summary>The host's UI context: runs what is posted, and keeps what it throws.</summary>
        private class HostUiContext : SynchronizationContext
        {
            public List<Exception> Thrown { get; } = new List<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Thrown.Add(e);
                }
            }
        }
    }

    /// <summary>
    /// The start on a setting folder of its own, up to the devices' activation. Dispose deactivates the devices and
    /// gives back the process-wide state the start binds (the alarm manager, the system parameter, the vision
    /// environment and recipe); the other tests bind their own.
    /// </summary>
    internal sealed class HostStart : IDisposable
    {
        private static readonly FieldInfo[] Statics =
        {
            typeof(AlarmManager).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(SystemParameterManager).GetField("_IsInitialized", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(VisionEnv).GetField("_auroraEnv", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(RecipeFileManager).GetField("<Recipe>k__BackingField", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(VisionRecipeManager).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(VisionRecipeManager).GetField("_loadedFrom", BindingFlags.NonPublic | BindingFlags.Static),
        };

        private readonly object[] _Before = Statics.Select(f => f.GetValue(null)).ToArray();

        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "StartTests_" + Guid.NewGuid().ToString("N"));
        public AuroraEnvironment Env { get; }
        public MachineEquipmentSetup Setup { get; }

        /// <param name="settings">Writes into the setting folder before the start reads it.</param>
        public HostStart(Action<string> settings = null)
        {
            Statics[0].SetValue(null, null);
            Statics[1].SetValue(null, false);
            Directory.CreateDirectory(Dir);
            settings?.Invoke(Dir);
            Env = new AuroraEnvironment(Dir);
            Setup = new MachineEquipmentSetup { AuroraEnv = Env };
            Env.Settings.Register("Equipment", new EquipmentInfo { Name = Setup.GetEquipmentName() }, null);

            Setup.RegisterSettings(Env.Settings.Registrar);
            Setup.RegisterDevices(Env.Devices);
            Setup.RegisterModels(Env.Registrations.ModelRegister);
            Setup.RegisterRecipes(Env.Registrations.RecipeRegister);
            Setup.RegisterIngredients(Env.Registrations.IngredientsRegister);
            Setup.RegisterSequences(Env.Sequences.Registrar);
            Setup.RegisterServices(Env.Services);
            Setup.RegisterLanguageResource(Env.Registrations.LangResourceRegister);
            Setup.RegisterShortcuts(Env.Registrations.ShortcutRegister);

            // Awaited from the thread pool, as the host does off its UI thread: under Mono, a continuation posted to
            // the test framework's context after the devices' worker thread is at times never run.
            Assert.True(Task.Run(() => Setup.ActivateDevices()).Wait(30000));
        }

        public void Dispose()
        {
            foreach (Device device in Env.DeviceManager.GetDevices())
                device.Deactivate();
            for (int i = 0; i < Statics.Length; i++)
                Statics[i].SetValue(null, _Before[i]);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
