using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aurora;
using Aurora.Api;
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
}
