using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Aurora;
using Aurora.Api;
using AuroraCellTracker;
using AuroraIO;
using AuroraLaser;
using AuroraLaserScanner;
using AuroraOCT;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using WeldingCommon.Alarm;
using WeldingCommon.Sequences;
using WeldingCommon.Settings;
using Xunit;

// The sequences, AlarmManager and the host's ApplicationExt keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldingCommon.Tests
{
    /// <summary>
    /// Runs the module's sequences by the ids CommonSequenceManager registers them under, through the host stand-in's
    /// engine, on device stand-ins, and reads what the stand-ins recorded and what the sequences handed back.
    /// </summary>
    public class SequenceTests : IDisposable
    {
        private readonly string _Dir;
        private readonly AuroraEnvironment _Env;
        private readonly SystemParameter _SystemParameter = new SystemParameter { WeldLinesTaskTimeOut = 5 };

        /// <summary>Binds AlarmManager's static instance to a test's environment.</summary>
        private class AlarmBinding : AlarmManager
        {
            private AlarmBinding() : base(null) { }

            public static void Bind(IAuroraEnvironment env) => _Instance = new AlarmManager(env);
        }

        public SequenceTests()
        {
            _Dir = Path.Combine(Path.GetTempPath(), "SequenceTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
            _Env = new AuroraEnvironment(_Dir);
            AlarmBinding.Bind(_Env);
            Status.Init(_Env);
            _Env.Settings.Register(CommonSettingIds.SystemParameter, _SystemParameter, null);
            _Env.Settings.Register(CommonSettingIds.Sequence, new SequenceSetting(), null);
            new MachineSequenceManager().Register(_Env, _Env.Sequences.Registrar);
        }

        public void Dispose()
        {
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private T AddDevice<T>(string id, T device, IDeviceConfig config, bool activate = true) where T : Device
        {
            _Env.Devices.Register(id, () => device, config);
            if (activate)
                _Env.Devices[id].Activate();
            return device;
        }

        private Scanner AddScanner() => AddDevice("Scanner", new Scanner("Scanner", true), new ScannerConfig());

        private SequenceActionResult Run(string id, object initParam) => _Env.Sequences.Get(id).Run(initParam);

        private static List<string> Names(IEnumerable<ScannerCommand> commands) => commands.Select(c => c.Name).ToList();

        private static (double X, double Y) XY(ScannerCommand c) => (Convert.ToDouble(c.Args[0]), Convert.ToDouble(c.Args[1]));

        [Fact]
        public void MarkGrid_MarksACrossOnEachGridPointAndExecutesTheList()
        {
            Scanner scanner = AddScanner();

            var result = Run(CommonSequenceIds.SeqMarkGrid, new SeqMarkGrid_InitParam
            {
                ColumnCount = 3, RowCount = 2, UnitLength = 10, MarkPower = 20, MarkSpeed = 100, MarkLength = 2,
            });

            Assert.True(((SeqMarkGrid_OutParam)result.Param).Success);
            Assert.Equal(eListNo.List2, scanner.ExecutedList);
            List<ScannerCommand> list = scanner.GetList(eListNo.List2);
            List<ScannerCommand> moves = list.Where(c => c.Name == "JumpAbs" || c.Name == "MarkAbs").ToList();
            Assert.Equal(6 * 4, moves.Count);
            var points = new List<(double, double)>();
            for (int i = 0; i < moves.Count; i += 4)
            {
                Assert.Equal(new[] { "JumpAbs", "MarkAbs", "JumpAbs", "MarkAbs" }, Names(moves.Skip(i).Take(4)));
                (double x0, double y0) = XY(moves[i]);
                (double x1, double y1) = XY(moves[i + 1]);
                Assert.Equal(2, x1 - x0, 6);
                Assert.Equal(y0, y1, 6);
                points.Add((x0 + 1, y0));
            }
            Assert.Equal(new[] { (-10.0, -5.0), (-10.0, 5.0), (0.0, -5.0), (0.0, 5.0), (10.0, -5.0), (10.0, 5.0) }, points);
            Assert.Contains(list, c => c.Name == "WriteDA" && Convert.ToSingle(c.Args[1]) == 20f);
            // Complete puts back table 1 and zero output.
            Assert.Equal(1, scanner.CorrectionTable);
        }
    }
}
