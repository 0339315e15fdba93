using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// The start HostRun makes, in-process, for the tests that run a job through what it registers: the machine's
    /// setup on the host stand-in's environment (settings in a folder of its own) and its hooks in the host's order,
    /// the WPF one (RegisterViews) left out. Dispose deactivates the devices and gives back the process-wide statics
    /// that the start binds to its environment.
    /// </summary>
    internal sealed class HostStart : IDisposable
    {
        private static readonly FieldInfo[] Statics =
        {
            typeof(AlarmManager).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(SystemParameterManager).GetField("_IsInitialized", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(Status).GetField(nameof(Status.AuroraEnv)),
            typeof(VisionRecipeManager).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static),
        };
        private readonly object[] _Before = Statics.Select(f => f.GetValue(null)).ToArray();
        private readonly IAuroraEnvironment _VisionEnvBefore = VisionEnv.AuroraEnv;
        private readonly VisionRecipe _RecipeBefore = RecipeFileManager.Recipe;
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "HostStart_" + Guid.NewGuid().ToString("N"));

        public AuroraEnvironment Env { get; }
        public MachineEquipmentSetup Setup { get; }

        public HostStart()
        {
            // The alarm manager and the system parameters are bound once a process: the start binds its own.
            Statics[0].SetValue(null, null);
            Statics[1].SetValue(null, false);
            Env = new AuroraEnvironment(_Dir);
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
        }

        /// <summary>
        /// Awaited from the thread pool, as the host does off its UI thread: under Mono, a continuation posted to the
        /// test framework's context after the devices' worker thread is at times never run.
        /// </summary>
        public void ActivateDevices() => Assert.True(Task.Run(() => Setup.ActivateDevices()).Wait(30000));

        public void Dispose()
        {
            foreach (Device device in Env.DeviceManager.GetDevices().Where(d => d.IsActivated))
                device.Deactivate();
            for (int i = 0; i < Statics.Length; i++)
                Statics[i].SetValue(null, _Before[i]);
            VisionEnv.AuroraEnv = _VisionEnvBefore;
            RecipeFileManager.Recipe = _RecipeBefore;
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }
    }
}
