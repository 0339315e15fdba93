// Stand-in for the host framework's sequence engine (Aurora.Api.SequenceBuilder, SequenceContext, ISequence,
// SequenceEntry): a builder holds action, decision and sub-sequence nodes and the flows between them
// (`Init > a > b`, `b > Final`); a sequence runs the flow on its own thread from Init to Final. An action's result
// is handed to the next node, an action returning null ends the run, a decision names the next node among its
// flows (or "#FINAL#", or null to end), a sub-sequence runs its own builder with the result before it as its
// InitParam. Stop and EmergencyStop end the run at the next node boundary (OnStopped / OnForceError); an
// exception in a node ends it through OnForceError (what a handler throws is logged, the run still ends). The
// completion callback gets the last result handed to Final, or null when the run did not reach it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Aurora.Api.Manager;

namespace Aurora.Api
{
    public enum LogLevel
    {
        None,
        Normal,
        Info,
        Verbose,
    }

    /// <summary>The stand-in knows three states; the host's other names are aliases of them.</summary>
    public enum SequenceRunState
    {
        Idle = 0,
        None = Idle,
        Ready = Idle,
        Run = 1,
        Start = Run,
        Starting = Run,
        Running = Run,
        Busy = Run,
        Stopping = 2,
    }

    public enum SequenceErrorCode
    {
        None = 0,
        Canceled = -1000,
        RetryTimeout = -4000,
    }

    public partial class SequenceActionResult
    {
        public SequenceActionResult() { }
        public SequenceActionResult(object param) { Param = param; }
        public object Param { get; set; }
    }

    public static partial class SequenceAction
    {
        public static SequenceActionResult Ok() => new SequenceActionResult();
        public static SequenceActionResult Ok(object param) => new SequenceActionResult(param);
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Property)]
    public partial class SequenceNameAttribute : Attribute
    {
        public SequenceNameAttribute() { }
        public SequenceNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public partial class SequenceNode
    {
        internal SequenceNode(SequenceBuilder builder, string id) { Builder = builder; Id = id; }
        internal SequenceBuilder Builder { get; }
        public string Id { get; }

        public static SequenceChain operator >(SequenceNode a, SequenceNode b) => new SequenceChain(a) > b;
        public static SequenceChain operator <(SequenceNode a, SequenceNode b) => new SequenceChain(b) > a;
    }

    /// <summary>Nodes joined by `>`: each flows to the one after it.</summary>
    public partial class SequenceChain
    {
        internal readonly List<string> Ids = new List<string>();

        internal SequenceChain(SequenceNode first) { Ids.Add(first.Id); }

        public static SequenceChain operator >(SequenceChain chain, SequenceNode next)
        {
            chain.Ids.Add(next.Id);
            return chain;
        }

        public static SequenceChain operator <(SequenceChain chain, SequenceNode previous)
        {
            chain.Ids.Insert(0, previous.Id);
            return chain;
        }
    }

    public partial class SequenceBuilder
    {
        public const string INIT = "#INIT#";
        public const string FINAL = "#FINAL#";

        internal readonly Dictionary<string, Func<SequenceContext, string, SequenceActionResult, SequenceActionResult>> Actions = new Dictionary<string, Func<SequenceContext, string, SequenceActionResult, SequenceActionResult>>();
        internal readonly Dictionary<string, Func<SequenceContext, string, ICollection<string>, SequenceActionResult, string>> Decisions = new Dictionary<string, Func<SequenceContext, string, ICollection<string>, SequenceActionResult, string>>();
        internal readonly Dictionary<string, SequenceBuilder> Subsequences = new Dictionary<string, SequenceBuilder>();
        internal readonly Dictionary<string, List<string>> Next = new Dictionary<string, List<string>>();
        internal Action<SequenceContext> Stopped;
        internal Action<SequenceContext, string> ForceError;

        public SequenceBuilder(int maxQueueSize = 1000, bool concurrency = false, LogLevel logLevel = LogLevel.Normal, bool useProfiler = false)
        {
            MaxQueueSize = maxQueueSize;
            LogLevel = logLevel;
        }

        public int MaxQueueSize { get; }
        public LogLevel LogLevel { get; }

        public SequenceNode Init => new SequenceNode(this, INIT);
        public SequenceNode Final => new SequenceNode(this, FINAL);
        public SequenceNode this[string id] => new SequenceNode(this, id);

        public SequenceBuilder AddAction(string id, Func<SequenceContext, string, SequenceActionResult, SequenceActionResult> action)
        {
            Actions[id] = action;
            return this;
        }

        public SequenceBuilder AddDecision(string id, Func<SequenceContext, string, ICollection<string>, SequenceActionResult, string> decision)
        {
            Decisions[id] = decision;
            return this;
        }

        public SequenceBuilder AddSubsequence(string id, SequenceBuilder builder)
        {
            Subsequences[id] = builder;
            return this;
        }

        public SequenceBuilder Flows(params SequenceChain[] chains)
        {
            foreach (SequenceChain chain in chains)
            {
                for (int i = 0; i + 1 < chain.Ids.Count; i++)
                {
                    if (!Next.TryGetValue(chain.Ids[i], out List<string> list))
                        Next[chain.Ids[i]] = list = new List<string>();
                    if (!list.Contains(chain.Ids[i + 1]))
                        list.Add(chain.Ids[i + 1]);
                }
            }
            return this;
        }

        public SequenceBuilder OnStopped(Action<SequenceContext> onStopped)
        {
            Stopped = onStopped;
            return this;
        }

        public SequenceBuilder OnForceError(Action<SequenceContext, string> onForceError)
        {
            ForceError = onForceError;
            return this;
        }

        internal ICollection<string> Branches(string id) => Next.TryGetValue(id, out List<string> list) ? list : new List<string>();
    }

    /// <summary>Thrown inside a run when a stop ends it; never leaves the engine.</summary>
    internal class SequenceEndException : Exception
    {
        public SequenceEndException(string message) : base(message) { }
    }

    public partial class SequenceContext
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly SequenceContext _parent;

        public SequenceContext(IAuroraEnvironment env, string sequenceId, SequenceContext parent = null)
        {
            Environment = env;
            SequenceId = sequenceId;
            _parent = parent;
        }

        public IAuroraEnvironment Environment { get; }
        public string SequenceId { get; }
        public IDeviceManager Devices => Environment?.DeviceManager;
        public ISettingEntry Settings => Environment?.SettingEntry;
        public IAlarmService AlarmService => Environment?.AlarmService;
        public IEventPublisher EventPublisher => Environment?.EventPublisher;
        public ServiceRegistry Services => (Environment as AuroraEnvironment)?.Services;
        public RecipeEntry Recipes => (Environment as AuroraEnvironment)?.Recipes;
        public ModelEntry Models => (Environment as AuroraEnvironment)?.Models;

        internal volatile bool StopRequested;
        internal volatile bool Emergency;

        public bool Stopped => StopRequested || (_parent != null && _parent.Stopped);

        public void PutValue<T>(string key, T value)
        {
            lock (_values)
                _values[key] = value;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (_values)
            {
                if (_values.TryGetValue(key, out object o) && o is T t)
                {
                    value = t;
                    return true;
                }
            }
            value = default;
            return false;
        }

        /// <summary>0 when task gives true; -4000 when timeoutMs passes first; -1000 when the sequence is stopped.</summary>
        public int RetryUntilSuccess(Func<bool> task, int timeoutMs, int intervalMs = 10, bool ignoreStop = false)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                if (task())
                    return 0;
                if (!ignoreStop && Stopped)
                    return (int)SequenceErrorCode.Canceled;
                if (watch.ElapsedMilliseconds >= timeoutMs)
                    return (int)SequenceErrorCode.RetryTimeout;
                Thread.Sleep(Math.Max(1, intervalMs));
            }
        }
    }

    public partial interface ISequence
    {
        string Id { get; }
        SequenceRunState RunState { get; }
        event EventHandler<(string Id, SequenceRunState RunState)> RunStateChanged;
        bool Start(object initParam, Action<SequenceActionResult> onCompleted = null, bool isShowTaskDialog = false);
        void Stop();
        void EmergencyStop();
    }

    public partial class Sequence : ISequence
    {
        private static readonly Logger Log = new Logger("Sequence");
        private readonly IAuroraEnvironment _env;
        private readonly object _lock = new object();
        private SequenceContext _context;
        private Thread _thread;
        private SequenceRunState _runState = SequenceRunState.Idle;

        public Sequence(IAuroraEnvironment env, string id, SequenceBuilder builder)
        {
            _env = env;
            Id = id;
            Builder = builder;
        }

        public string Id { get; }
        public SequenceBuilder Builder { get; }
        public SequenceActionResult LastResult { get; private set; }
        public string LastError { get; private set; }

        public event EventHandler<(string Id, SequenceRunState RunState)> RunStateChanged;

        public SequenceRunState RunState
        {
            get => _runState;
            private set
            {
                _runState = value;
                RunStateChanged?.Invoke(this, (Id, value));
            }
        }

        public bool Start(object initParam, Action<SequenceActionResult> onCompleted = null, bool isShowTaskDialog = false)
        {
            lock (_lock)
            {
                if (RunState != SequenceRunState.Idle)
                    return false;
                _context = new SequenceContext(_env, Id);
                LastResult = null;
                LastError = null;
                RunState = SequenceRunState.Run;
                SequenceContext context = _context;
                _thread = new Thread(() =>
                {
                    SequenceActionResult result = null;
                    try
                    {
                        result = Execute(Builder, context, new SequenceActionResult(initParam), out string error);
                        LastError = error;
                    }
                    finally
                    {
                        LastResult = result;
                        lock (_lock)
                            RunState = SequenceRunState.Idle;
                    }
                    onCompleted?.Invoke(result);
                })
                { IsBackground = true, Name = Id };
                _thread.Start();
                return true;
            }
        }

        /// <summary>Runs to the end on the calling thread and gives back the result handed to Final.</summary>
        public SequenceActionResult Run(object initParam)
        {
            SequenceActionResult result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                if (!Start(initParam, r => { result = r; done.Set(); }))
                    return null;
                done.Wait();
            }
            return result;
        }

        public bool Wait(int timeoutMs)
        {
            Thread thread = _thread;
            return thread == null || thread.Join(timeoutMs);
        }

        public void Stop()
        {
            SequenceContext context = _context;
            if (context == null || RunState == SequenceRunState.Idle)
                return;
            context.StopRequested = true;
        }

        public void EmergencyStop()
        {
            SequenceContext context = _context;
            if (context == null || RunState == SequenceRunState.Idle)
                return;
            context.Emergency = true;
            context.StopRequested = true;
        }

        /// <summary>Runs builder's flow in context; error is null, "Stopped", "EmergencyStop" or an exception's message.</summary>
        internal static SequenceActionResult Execute(SequenceBuilder builder, SequenceContext context, SequenceActionResult start, out string error)
        {
            error = null;
            string current = SequenceBuilder.INIT;
            SequenceActionResult result = start;
            try
            {
                while (true)
                {
                    if (context.Stopped)
                        throw new SequenceEndException(context.Emergency ? "EmergencyStop" : "Stopped");

                    string next;
                    ICollection<string> branches = builder.Branches(current);
                    if (current == SequenceBuilder.INIT)
                    {
                        next = branches.FirstOrDefault();
                    }
                    else if (builder.Decisions.TryGetValue(current, out var decision))
                    {
                        next = decision(context, current, branches, result);
                    }
                    else
                    {
                        if (builder.Actions.TryGetValue(current, out var action))
                            result = action(context, current, result);
                        else if (builder.Subsequences.TryGetValue(current, out SequenceBuilder sub))
                            result = RunSubsequence(sub, context, current, result);
                        else
                            throw new InvalidOperationException($"Sequence node '{current}' is not defined.");
                        if (result == null)
                            return null;
                        next = branches.FirstOrDefault();
                    }

                    if (builder.LogLevel >= LogLevel.Verbose)
                        Log.I($"{context.SequenceId}: {current} -> {next}");
                    if (next == null)
                        return null;
                    if (next == SequenceBuilder.FINAL)
                        return result;
                    if (!builder.Actions.ContainsKey(next) && !builder.Decisions.ContainsKey(next) && !builder.Subsequences.ContainsKey(next))
                        throw new InvalidOperationException($"Sequence node '{next}' (after '{current}') is not defined.");
                    current = next;
                }
            }
            catch (SequenceEndException e)
            {
                error = e.Message;
                if (context.Emergency)
                    RunHandler(context, () => builder.ForceError?.Invoke(context, e.Message));
                else
                    RunHandler(context, () => builder.Stopped?.Invoke(context));
                return null;
            }
            catch (Exception e)
            {
                error = e.Message;
                Log.E($"{context.SequenceId}: {current}: {e}");
                RunHandler(context, () => builder.ForceError?.Invoke(context, e.Message));
                return null;
            }
        }

        /// <summary>Runs OnStopped or OnForceError: what the handler throws is logged, and the run still ends with its error.</summary>
        private static void RunHandler(SequenceContext context, Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Log.E($"{context.SequenceId}: stop/error handler: {e}");
            }
        }

        private static SequenceActionResult RunSubsequence(SequenceBuilder sub, SequenceContext parent, string id, SequenceActionResult param)
        {
            SequenceContext context = new SequenceContext(parent.Environment, id, parent);
            SequenceActionResult result = Execute(sub, context, param, out string error);
            if (error != null && parent.Stopped)
                throw new SequenceEndException(parent.Emergency ? "EmergencyStop" : "Stopped");
            return result;
        }
    }

    public partial interface ISequenceEntry
    {
        ISequence this[string id] { get; }
    }

    public partial class SequenceEntry : ISequenceEntry
    {
        private readonly IAuroraEnvironment _env;
        private readonly Dictionary<string, Sequence> _sequences = new Dictionary<string, Sequence>();

        public SequenceEntry(IAuroraEnvironment env) { _env = env; }

        public IEnumerable<string> Ids => _sequences.Keys;

        public void Register(string id, SequenceBuilder builder, Func<string, object> view)
        {
            _sequences[id] = new Sequence(_env, id, builder);
        }

        public SequenceRegister Registrar => Register;

        public ISequence this[string id] => _sequences.TryGetValue(id, out Sequence s) ? s : null;

        public Sequence Get(string id) => _sequences.TryGetValue(id, out Sequence s) ? s : null;
    }

    /// <summary>The activated recipe's items by subject.</summary>
    public partial class RecipeEntry
    {
        public readonly Dictionary<string, object> Items = new Dictionary<string, object>();
        public object this[string subject] => Items.TryGetValue(subject, out object o) ? o : null;
    }

    /// <summary>Model items by model name and subject.</summary>
    public partial class ModelEntry
    {
        public readonly Dictionary<(string Model, string Subject), object> Items = new Dictionary<(string, string), object>();
        public object ModelItem(string modelName, string subject) => Items.TryGetValue((modelName, subject), out object o) ? o : null;
    }
}
