/*
 * The PLC controller, its monitor sequence and the laser I/O control are tested over simulated or
 * real links, each on its own AuroraEnvironment over a temp folder. NewPlc writes four CSV memory
 * maps, for bit and word inputs and outputs, and registers the controller with them. The tests
 * then act as the PLC side by writing bits and words through the same controller and use WaitFor
 * to give the controller time to react. The timing checks allow generous timeouts over the
 * heartbeat echo and the silence alarm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aurora;
using Aurora.Api;
using AuroraPLC;
using WeldingCommon.Alarm;
using WeldingCommon.Data;
using WeldingCommon.Devices;
using WeldingCommon.Devices.Laser;
using Xunit;
using static WeldingCommon.Devices.PLCController;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The module's devices on the device stand-ins: the PLC link and its report data, the PLC monitor sequence and
    /// the prismatic scanner's laser I/O.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// These short names hold the M and D device areas that every read and write passes; the
        /// maps give M addresses to bits and D addresses to words.
        /// </summary>
        private const ePLCDevice M = ePLCDevice.PLC_DEVICE_TYPE_MX_M;
        private const ePLCDevice D = ePLCDevice.PLC_DEVICE_TYPE_MX_D;

        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wc-dev-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Memory maps as the machine's files give them: each signal's offset and its PLC address.</summary>
        private static PLCConfig WriteMaps(string dir)
        {
            // Each map file has a header row, then one row per signal; the offset column is the
            // index the tests read and write by.
            string Map(string name, params string[] rows)
            {
                string path = Path.Combine(dir, name + ".csv");
                File.WriteAllLines(path, new[] { "Name,Offset,Address,Description" }.Concat(rows));
                return path;
            }
            return new PLCConfig
            {
                BitInputPath = Map("BitIn", "PLC_LIVE_STATUS,0x00,M1000,live", "PLC_AUTO_REQ,0x02,M1002,auto", "PLC_MANUAL_REQ,0x03,M1003,manual", "PLC_RMS_PARAMETER_READ_REQUEST,0x25,M1037,rms"),
                BitOutputPath = Map("BitOut", "PC_LIVE_STATUS,0x00,M2000,live"),
                WordInputPath = Map("WordIn", "PLC_PAGE_NO,0x01,D1001,page", "PLC_CELL_ID_01,0x14,D1020,cell"),
                WordOutputPath = Map("WordOut", "PC_PAGE_NO,0x01,D2001,page", "PC_WELD_OFFSET_X,0x08,D2008,x", "PC_DISPLACEMENT1_MEASUREMENT,0x0C,D2012,disp"),
            };
        }

        private static (AuroraEnvironment, CommonPLCController) NewPlc(bool isSimul)
        {
            string dir = NewDir();
            var env = new AuroraEnvironment(dir);
            // The factory gets the CSV map type and the PLCConfig built from the written files,
            // and the controller is fetched back by its id.
            env.Devices.Register("PLC", () => new CommonPLCController("PLC", ePLCNetType.PLC_MELSEC_NET, isSimul, PLCMMapFileType.MMAP_FILE_TYPE_CSV, env), WriteMaps(dir));
            return (env, (CommonPLCController)env.DeviceManager["PLC"]);
        }

        /// <summary>
        /// WaitFor polls every 20 ms until the condition holds or timeoutMs runs out, then checks
        /// once more so a late success still counts; 5000 ms gives up to 250 polls plus the final
        /// check.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            for (int t = 0; t < timeoutMs; t += 20)
            {
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        [Fact]
        public void PlcLink_LoadsMapsEchoesHeartbeatRaisesSilenceAlarmAndPublishesAutoRequests()
        {
            var (env, plc) = NewPlc(isSimul: false);
            var subjects = new List<string>();
            foreach (string subject in new[] { "EventAutoRunStartRequest", "EventAutoRunStopRequest" })
                env.EventObservable.AsObservable(subject).Subscribe(m => { lock (subjects) subjects.Add(m.Subject); });
            // The alarm manager is a process-wide singleton; its instance is cleared by reflection
            // so Init binds to this test's environment, and the old value is put back in finally.
            FieldInfo instance = typeof(AlarmManager).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            object before = instance.GetValue(null);
            instance.SetValue(null, null);
            AlarmManager.Init(env);
            try
            {
                // Activate returns 0 on success, and each count matches the rows in its map file.
                Assert.Equal(0, plc.Activate());
                Assert.Equal((4, 1, 2, 3), (plc.BitInputs.Count, plc.BitOutputs.Count, plc.WordInputs.Count, plc.WordOutputs.Count));

                // The PLC toggles its live bit shortly after the link is up; the PC bit follows about 1 s later.
                Thread.Sleep(400);
                // The alarm is not raised right after the link comes up, since the silence window
                // has not yet run out.
                Assert.False(AlarmManager.IsOccuredAlarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT));
                plc.WriteBit((int)eCommonBitInput.PLC_LIVE_STATUS, true, M, false);
                Thread.Sleep(300);
                Assert.False(plc.ReadOutBit(eCommonBitOutput.PC_LIVE_STATUS).Item2);
                Assert.True(WaitFor(() => plc.ReadOutBit(eCommonBitOutput.PC_LIVE_STATUS).Item2, 5000));

                // Auto request raised, then released: only the rising edge publishes the start request.
                plc.WriteBit((int)eCommonBitInput.PLC_AUTO_REQ, true, M, false);
                Assert.True(WaitFor(() => { lock (subjects) return subjects.Count == 1; }, 5000));
                // The stop subject is subscribed too, so the list holding only the start request
                // shows the falling edge publishes nothing.
                plc.WriteBit((int)eCommonBitInput.PLC_AUTO_REQ, false, M, false);
                Thread.Sleep(500);
                lock (subjects)
                    Assert.Equal(new[] { "EventAutoRunStartRequest" }, subjects);

                // Then the PLC goes silent: the disconnect alarm comes once 10 s have passed since its last toggle.
                Assert.False(AlarmManager.IsOccuredAlarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT));
                // The wait allows 15 s for a window of 10 s counted from the last toggle.
                Assert.True(WaitFor(() => AlarmManager.IsOccuredAlarm(AlarmCode.ALARM_DEVICE_PLC_DISCONNECT), 15000));
            }
            finally
            {
                // Deactivation and the restore of the alarm instance run even when an assert
                // fails.
                plc.Deactivate();
                instance.SetValue(null, before);
            }
        }

        [Fact]
        public void PlcReportData_UpdateReadsWordsAndThrowsUploadWritesScaledAndStopsAtAFailure()
        {
            // The simulated link keeps what is written, so the PLC side and the PC side can be set
            // and read through one controller.
            var (env, plc) = NewPlc(isSimul: true);
            Assert.Equal(0, plc.Activate());
            // The PLC's side: a page number and a double word.
            plc.WriteWord(0x01, (short)7, D, false);
            plc.WriteDWord(0x14, 123456, D, false);

            var page = new PLCReportData("Page") { Address = 0x01, IsUpdate = true };
            // cell is read as a double word and also thrown: the value read is written again at
            // word address 0x08.
            var cell = new PLCReportData("Cell") { Address = 0x14, IsUpdate = true, IsDoubleWord = true, IsThrow = true, ThrowAddress = 0x08 };
            // With IsUpdate false the item is skipped, so its Value stays -1.
            var idle = new PLCReportData("Idle") { Address = 0x01, IsUpdate = false, Value = -1 };
            Assert.Equal(0, plc.UpdateReportDatas(new List<PLCReportData> { page, cell, idle }));
            Assert.Equal((7.0, 123456.0, -1.0), (page.Value, cell.Value, idle.Value));
            Assert.Equal(123456, plc.ReadDWord(0x08, D, false).Item2);

            // The upload scales by 10 to the power of PlacePoint: 70000.25 with 3 places becomes
            // 70000250, and 12.5 with 1 place becomes 125.
            var disp = new PLCReportData("Disp") { Address = 0x0C, IsUpdate = true, IsDoubleWord = true, PlacePoint = 3, Value = 70000.25 };
            var pageOut = new PLCReportData("PageOut") { Address = 0x01, IsUpdate = true, PlacePoint = 1, Value = 12.5 };
            Assert.Equal(0, plc.UploadReportDatas(new List<PLCReportData> { disp, pageOut }));
            Assert.Equal(70000250, plc.ReadDWord(0x0C, D, false).Item2);
            Assert.Equal(125, plc.ReadWord(0x01, D, false).Item2);

            // An address the map lacks fails the call there; the items before it are already done.
            var missing = new PLCReportData("Missing") { Address = 0x05, IsUpdate = true, Value = 1 };
            pageOut.Value = 3;
            // The missing address 0x05 stops the call with -1000, but pageOut, listed before it,
            // has already been written as 3 with one place, that is 30.
            Assert.Equal(-1000, plc.UploadReportDatas(new List<PLCReportData> { pageOut, missing, disp }));
            Assert.Equal(30, plc.ReadWord(0x01, D, false).Item2);
            // An update on the same missing address fails with the word-read error code instead.
            Assert.Equal((int)ePLCErrCode.PLC_WORD_READ_REQUEST_FAIL, plc.UpdateReportDatas(new List<PLCReportData> { missing }));
            plc.Deactivate();
        }

        [Fact]
        public void PlcMonitor_WaitsForActivationReconnectsADroppedLinkAndEndsWhenStopped()
        {
            var (env, plc) = NewPlc(isSimul: false);
            // The monitor is registered from its builder and fetched as an ISequence, so it is
            // started and stopped like any sequence.
            env.Sequences.Register(CommonSequenceIds.PLCMonitor, PLCMonitor.Builder(), null);
            ISequence monitor = env.SequenceEntry[CommonSequenceIds.PLCMonitor];
            var done = new ManualResetEventSlim();
            try
            {
                // The monitor starts before the PLC is activated and must keep running while it
                // waits.
                Assert.True(monitor.Start(null, r => done.Set(), false));
                Thread.Sleep(200);
                Assert.Equal(SequenceRunState.Run, monitor.RunState);

                Assert.Equal(0, plc.Activate());
                Thread.Sleep(200);
                // The link drops: the monitor finds it down while the PLC is active and reconnects.
                plc.PLCNet.Close();
                Assert.True(WaitFor(() => plc.IsConnected, 15000));

                // Stop ends the run: the completion callback sets done, then the state returns to
                // Idle.
                monitor.Stop();
                Assert.True(done.Wait(10000));
                Assert.True(WaitFor(() => monitor.RunState == SequenceRunState.Idle, 5000));
            }
            finally
            {
                plc.Deactivate();
            }
        }

        [Fact]
        public void LaserIO_ActivatesAfterItsBoardWritesEmissionAndNeedsBothReadyInputs()
        {
            var env = new AuroraEnvironment(NewDir());
            // The laser control is built on the board and works through the board's I/O unit.
            var board = new PAIX_PrismaticScanner(env, "IO_Board", true);
            var laser = new LaserIOControl(board, "LaserIO");
            Assert.Equal(("LaserIO", true), (laser.DeviceId, laser.IsSimul));

            // Activating the laser before its board fails with -17000; once the board is active,
            // it succeeds.
            Assert.Equal(-17000, laser.Activate());
            Assert.Equal(0, board.Activate());
            Assert.Equal(0, laser.Activate());

            // Emission drives output bit 1 of the board.
            laser.SetEmmision(true);
            Assert.True(board._iOUnit.ReadDoBit(1));
            laser.SetEmmision(false);
            Assert.False(board._iOUnit.ReadDoBit(1));

            // Readiness needs both the core and the ring laser ready inputs; one alone reads as
            // not ready.
            board._iOUnit.SetDiBit((int)PAIX_PrismaticScanner.ePrismaticDIAddress.CoreLaser_Laser_Ready, true);
            Assert.False(laser.GetLaserReady());
            board._iOUnit.SetDiBit((int)PAIX_PrismaticScanner.ePrismaticDIAddress.RingLaser_Laser_Ready, true);
            Assert.True(laser.GetLaserReady());
            Assert.True(board.ReadDiBit(PAIX_PrismaticScanner.ePrismaticDIAddress.RingLaser_Laser_Ready));
        }
    }
}
