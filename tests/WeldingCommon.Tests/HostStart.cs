using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Aurora;
using Aurora.Api;
using Aurora.View;
using VisionCommon;
using WeldingCommon.Alarm;
using WeldingCommon.Settings;
using Xunit;

namespace WeldingCommon.Tests
{
    /// <summary>
    /// The start HostRun makes, in-process, for the tests that run a job through what it registers: the machine's
    /// setup on a setting folder of its own, its hooks in the host's order (the WPF one, RegisterViews, left out) and
    /// the devices' activation. Dispose deactivates the devices and gives back the process-wide state the start binds
    /// (the alarm manager, the system parameter, the module's status, the vision environment and recipe); the other
    /// tests bind their own.
    /// </summary>
    internal sealed class HostStart : IDisposable
    {
        private static readonly FieldInfo[] Statics =
        {
            typeof(AlarmManager).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(SystemParameterManager).GetField("_IsInitialized", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(Status).GetField(nameof(Status.AuroraEnv)),
            typeof(VisionEnv).GetField("_auroraEnv", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(RecipeFileManager).GetField("<Recipe>k__BackingField", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(VisionRecipeManager).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static),
            typeof(VisionRecipeManager).GetField("_loadedFrom", BindingFlags.NonPublic | BindingFlags.Static),
        };

        private readonly object[] _Before = Statics.Select(f => f.GetValue(null)).ToArray();

        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "HostStart_" + Guid.NewGuid().ToString("N"));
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

    /// <summary>What the message stand-in has shown so far, copied under its lock: the host's threads go on adding to it.</summary>
    internal static class Messages
    {
        public static List<(string Kind, string Title, string Text)> Shown()
        {
            lock (MessageUtil.Shown)
                return MessageUtil.Shown.ToList();
        }
    }
}
