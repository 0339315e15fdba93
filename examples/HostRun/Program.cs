// The host's part of a run, and no more: makes the stand-in environment (settings under the folder given with
// --settings, or HostRunSettings under the working folder), creates the machine's setup, calls its hooks in the
// host's order, activates the devices, starts up, runs the sequences named on the command line and prints what
// each returned, then shuts down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Aurora;
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using Newtonsoft.Json;
using WeldingCommon;

namespace HostRun
{
    internal static class Program
    {
        /// <summary>
        /// Each sequence gets this long to call back, and as long again after it is stopped, so one
        /// sequence can hold the run up to 60 s.
        /// </summary>
        private const int SequenceTimeoutMs = 30000;

        private static int Main(string[] args)
        {
            string settingFolder = Path.Combine(Environment.CurrentDirectory, "HostRunSettings");
            List<string> sequenceIds = new List<string>();
            // "--settings" takes the next argument as the folder; every other argument, including
            // a last "--settings" with nothing after it, is a sequence id. For example "--settings
            // cfg Home Auto" gives folder cfg and ids Home, Auto.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--settings" && i + 1 < args.Length)
                    settingFolder = args[++i];
                else
                    sequenceIds.Add(args[i]);
            }

            // The host runs the hooks on its UI thread: it has a dispatcher (the module observes events on it), and
            // what an async void hook throws is reported there.
            _ = Dispatcher.CurrentDispatcher;
            // With this context on the thread, awaits inside the hooks resume through
            // HostContext.Post, which runs them at once. An exception rethrown from an async void
            // hook is posted here too and reaches Report.
            SynchronizationContext.SetSynchronizationContext(new HostContext());

            Console.WriteLine($"== Settings folder: {Path.GetFullPath(settingFolder)}");
            // The environment is built before the setup, which reaches every registry through
            // AuroraEnv.
            AuroraEnvironment env = new AuroraEnvironment(settingFolder);
            MachineEquipmentSetup setup = new MachineEquipmentSetup { AuroraEnv = env };
            env.Settings.Register("Equipment", new EquipmentInfo { Name = setup.GetEquipmentName() }, null);
            Console.WriteLine($"== Equipment: {setup.GetEquipmentName()} ({setup.GetType().FullName}), simulation {ApplicationExt.IsSimulation}");

            // The hooks run in this fixed order, each through Hook, so a failing hook is printed
            // and the next one still runs. Later hooks can rely on earlier registrations;
            // RegisterViews, for one, looks up the scanner config that RegisterDevices registered.
            Hook("RegisterSettings", () => setup.RegisterSettings(env.Settings.Registrar));
            Hook("RegisterDevices", () => setup.RegisterDevices(env.Devices));
            Hook("RegisterModels", () => setup.RegisterModels(env.Registrations.ModelRegister));
            Hook("RegisterRecipes", () => setup.RegisterRecipes(env.Registrations.RecipeRegister));
            Hook("RegisterIngredients", () => setup.RegisterIngredients(env.Registrations.IngredientsRegister));
            Hook("RegisterSequences", () => setup.RegisterSequences(env.Sequences.Registrar));
            Hook("RegisterServices", () => setup.RegisterServices(env.Services));
            // This ViewManager and the status builder below are handed to their hooks and not read
            // again.
            Hook("RegisterViews", () => setup.RegisterViews(new ViewManager()));
            Hook("RegisterLanguageResource", () => setup.RegisterLanguageResource(env.Registrations.LangResourceRegister));
            Hook("RegisterShortcuts", () => setup.RegisterShortcuts(env.Registrations.ShortcutRegister));
            MainStatusBuilder status = new MainStatusBuilder();
            Hook("BuildMainStatusView", () => setup.BuildMainStatusView(status));

            Console.WriteLine("== Settings registered:");
            foreach (string id in env.Settings.Ids)
                Console.WriteLine($"   {id}: {env.SettingEntry[id]?.GetType().FullName}");
            Console.WriteLine("== Devices registered:");
            foreach (DeviceManager.Entry entry in env.Devices.Entries)
                Console.WriteLine($"   {entry.Id}: config {entry.Config?.GetType().FullName ?? "none"}");
            Console.WriteLine("== Sequences registered:");
            foreach (string id in env.Sequences.Ids)
                Console.WriteLine($"   {id}");

            // Wait blocks until activation ends; a fault arrives as an AggregateException, whose
            // inner chain Report walks.
            Hook("ActivateDevices", () => setup.ActivateDevices().Wait());
            Console.WriteLine("== Devices activated:");
            foreach (Device device in env.DeviceManager.GetDevices())
                Console.WriteLine($"   {device.DeviceId}: {device.GetType().FullName} {(device.IsActivated ? "activated" : "NOT activated")}");

            Hook("OnStartUp", () => setup.OnStartUp());
            // Any sequence that is not Idle here was started by OnStartUp, such as the monitor
            // sequences the settings switch on.
            Console.WriteLine("== Sequences running after start-up: " +
                List(env.Sequences.Ids.Where(id => env.SequenceEntry[id].RunState != SequenceRunState.Idle)));

            // The named sequences run one after another, in command-line order.
            foreach (string id in sequenceIds)
                RunSequence(env, id);

            Hook("OnShutDown", () => setup.OnShutDown());
            // Prints "none" when OnShutDown deactivated every device.
            Console.WriteLine("== Devices still activated after shutdown: " +
                List(env.DeviceManager.GetDevices().Where(d => d.IsActivated).Select(d => d.DeviceId)));
            Console.WriteLine("== Shut down.");
            // Flushed before Environment.Exit so that buffered output is still written.
            Console.Out.Flush();
            // Device timers and monitor threads are the host's to end with the process.
            Environment.Exit(0);
            return 0;
        }

        private static void RunSequence(AuroraEnvironment env, string id)
        {
            Console.WriteLine($"== Run sequence {id}");
            ISequence sequence = env.SequenceEntry[id];
            if (sequence == null)
            {
                Console.WriteLine($"   Error: sequence '{id}' is not registered.");
                return;
            }
            // The result stays null unless the completion callback runs. That callback may run on
            // another thread, which is why it signals done.
            SequenceActionResult result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                if (!sequence.Start(null, r => { result = r; done.Set(); }))
                {
                    Console.WriteLine($"   Error: sequence '{id}' is already running.");
                    return;
                }
                // On timeout the sequence is stopped and given another 30 s to finish; the
                // callback may still never come, and then result stays null.
                if (!done.Wait(SequenceTimeoutMs))
                {
                    sequence.Stop();
                    done.Wait(SequenceTimeoutMs);
                    Console.WriteLine($"   still running after {SequenceTimeoutMs / 1000} s: stopped");
                }
            }
            // LastError is read from the registry entry and is only printed when no result came
            // back. For example, with LastError "X" the line reads "returned: nothing (ended
            // before Final: X)".
            string error = env.Sequences.Get(id).LastError;
            Console.WriteLine(result == null
                ? $"   returned: nothing (ended before Final{(error == null ? "" : ": " + error)})"
                : $"   returned: {Describe(result.Param)}");
        }

        /// <summary>
        /// The query is enumerated twice, once by Any and once by Join; an empty one gives "none".
        /// </summary>
        private static string List(IEnumerable<string> ids) => ids.Any() ? string.Join(", ", ids) : "none";

        private static string Describe(object param)
        {
            if (param == null)
                return "Ok (no value)";
            try
            {
                // Reference loops are skipped rather than failing. If serialization still throws,
                // the fallback is the type name plus ToString. For example, 5 gives "Int32 5".
                return $"{param.GetType().Name} {JsonConvert.SerializeObject(param, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore })}";
            }
            catch (Exception)
            {
                return $"{param.GetType().Name} {param}";
            }
        }

        /// <summary>
        /// The name of the hook started last. HostContext labels async failures with it, so a
        /// failure posted after its own hook returned carries the name of whichever hook is
        /// current.
        /// </summary>
        private static string _Hook;

        private static void Hook(string name, Action hook)
        {
            _Hook = name;
            Console.WriteLine($"-- {name}");
            try
            {
                hook();
            }
            catch (Exception e)
            {
                Report(name, e);
            }
        }

        /// <summary>
        /// WPF (PresentationFramework, PresentationCore) is not in Mono: a hook that creates screens or merges
        /// resources stops there, and that part is followed through the code.
        /// </summary>
        private static void Report(string name, Exception e)
        {
            // The whole InnerException chain is searched, so an AggregateException from
            // ActivateDevices is matched too. Only the first line of the message is printed.
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if ((inner is FileNotFoundException || inner is TypeLoadException) && inner.Message.Contains("Presentation"))
                {
                    Console.WriteLine($"   {name}: WPF is not in Mono ({inner.GetType().Name}: {inner.Message.Split('\n')[0]}); this part is followed through the code, the host goes on.");
                    return;
                }
            }
            if (e is NotImplementedException)
            {
                // Keeps the first stack frame and cuts it before Mono's " [0x" IL offset, so "at
                // A.B () [0x00001] in ..." becomes "at A.B ()". With no stack trace, site is null
                // and prints empty.
                string site = e.StackTrace?.Split('\n')[0].Split(new[] { " [0x" }, StringSplitOptions.None)[0].Trim();
                Console.WriteLine($"   {name}: not implemented in Mono ({site}); this part is followed through the code, the host goes on.");
            }
            else
                Console.WriteLine($"   {name} failed: {e.GetType().Name}: {e.Message}");
        }

        /// <summary>Stands in for the host's UI dispatcher: runs what is posted, and reports what it throws.</summary>
        private class HostContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    // Runs the callback inline on the posting thread instead of queueing it, so an
                    // async continuation finishes before Post returns.
                    d(state);
                }
                catch (Exception e)
                {
                    Report(_Hook + " (async)", e);
                }
            }
        }
    }
}
