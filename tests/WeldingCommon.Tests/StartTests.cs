using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Aurora;
using Aurora.Api;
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
        /// <summary>The start binds process-wide statics to its environment; the other tests bind their own.</summary>
        private static readonly FieldInfo[] StartStatics =
        {
            typeof(AlarmManager).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(SystemParameterManager).GetField("_IsInitialized", BindingFlags.NonPublic | BindingFlags.Static),
        };

        [Fact]
        public void Start_RegistersWhatTheModuleLooksUp_ActivatesStartsMonitorsAndShutsDown()
        {
            object[] before = StartStatics.Select(f => f.GetValue(null)).ToArray();
            StartStatics[0].SetValue(null, null);
            StartStatics[1].SetValue(null, false);
            try
            {
                Start();
            }
            finally
            {
                for (int i = 0; i < StartStatics.Length; i++)
                    StartStatics[i].SetValue(null, before[i]);
            }
        }

        private static void Start()
        {
            string dir = Path.Combine(Path.GetTempPath(), "StartTests_" + Guid.NewGuid().ToString("N"));
            AuroraEnvironment env = new AuroraEnvironment(dir);
            MachineEquipmentSetup setup = new MachineEquipmentSetup { AuroraEnv = env };
            env.Settings.Register("Equipment", new EquipmentInfo { Name = setup.GetEquipmentName() }, null);

            setup.RegisterSettings(env.Settings.Registrar);
            setup.RegisterDevices(env.Devices);
            setup.RegisterModels(env.Registrations.ModelRegister);
            setup.RegisterRecipes(env.Registrations.RecipeRegister);
            setup.RegisterIngredients(env.Registrations.IngredientsRegister);
            setup.RegisterSequences(env.Sequences.Registrar);
            setup.RegisterServices(env.Services);
            setup.RegisterLanguageResource(env.Registrations.LangResourceRegister);
            setup.RegisterShortcuts(env.Registrations.ShortcutRegister);

            Assert.Subset(env.Settings.Ids.ToHashSet(), new[] { CommonSettingIds.SystemParameter, CommonSettingIds.LaserPowerCalParam,
                CommonSettingIds.Sequence, CommonSettingIds.DoorInterlock, CommonSettingIds.RmsDatas, CommonSettingIds.UploadDatas }.ToHashSet());
            string[] deviceIds = { CommonDeviceIds.PLCDevice, CommonDeviceIds.IODevice, CommonDeviceIds.Laser, CommonDeviceIds.LBAD,
                CommonDeviceIds.OCT, CommonDeviceIds.CellTracker, CommonDeviceIds.Scanner, CommonDeviceIds.SmcChiller, CommonDeviceIds.Light };
            Assert.Subset(env.Devices.Entries.Select(e => e.Id).ToHashSet(), deviceIds.ToHashSet());
            Assert.Subset(env.Sequences.Ids.ToHashSet(), new[] { CommonSequenceIds.SeqMarkGrid, CommonSequenceIds.SeqScannerCalibration,
                CommonSequenceIds.SeqUploadWeldingList, CommonSequenceIds.SeqTeachingRun, CommonSequenceIds.SeqScoutNormal,
                CommonSequenceIds.SeqScoutFlyingVision, CommonSequenceIds.SeqReceiveCellInfo, CommonSequenceIds.SeqReportCellResult,
                CommonSequenceIds.SeqCheckWeldingComplete, CommonSequenceIds.PLCMonitor, CommonSequenceIds.AlarmMonitor }.ToHashSet());

            // Awaited from the thread pool, as the host does off its UI thread: under Mono, a continuation posted to
            // the test framework's context after the devices' worker thread is at times never run.
            Assert.True(Task.Run(() => setup.ActivateDevices()).Wait(30000));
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
}
