// Stand-in for the vision framework's equipment adapter points (VisionCommon.EquipAdapter and the adapter
// interfaces, MotionManager, PositionManager, MachineSeqManager, SeqAdapter): the machine plugs its mode, trigger,
// alarm, motion, position, pattern and sequence adapters in here and the framework reads them back.
using System;
using System.Collections.Generic;
using Aurora.Api;
using Aurora.Api.Devices;

namespace VisionCommon
{
    public enum eResult { OK = 0, NG = -1 }

    public interface IEquipMode
    {
        bool IsSimulMode();
        bool IsDryrunOrTransferMode();
        bool IsNotDryrunAndTransferMode();
        bool IsDryrunMode();
        bool IsTransferMode();
    }

    public interface IEquipTrigger
    {
        int SetTrigger(object param = null);
        int SetSwTrigger(object param = null);
        int SetHwTrigger(object param = null);
        int TriggerOn();
        int TriggerOff();
        void TriggerOn(CamConfig camConfig);
        void TriggerOff(CamConfig camConfig);
    }

    public enum eVisionAlarmCode { None = 0, GrabFail = 1, PatternNotFound = 2, AlignFail = 3, CalibrationFail = 4, InspectionFail = 5 }

    public interface IVisionAlarm
    {
        int RegisterAlarm();
        int SetAlarm(eVisionAlarmCode visionAlarmCode);
        int SetAlarm(int alarmCode);
    }

    /// <summary>Keeps the last position it was moved to.</summary>
    public class DefaultMotion : IMotion
    {
        private Position _position = new Position();

        public int RelMove(Position delta)
        {
            _position = new Position { X = _position.X + delta.X, Y = _position.Y + delta.Y, Z = _position.Z + delta.Z, T = _position.T + delta.T };
            return (int)eResult.OK;
        }

        public int AbsMove(Position position)
        {
            _position = new Position { X = position.X, Y = position.Y, Z = position.Z, T = position.T };
            return (int)eResult.OK;
        }

        public int MovePosition(ePositionType positionType) => (int)eResult.OK;

        public Position GetPosition() => _position;
    }

    public interface IPositionAdapter
    {
        Position GetPosition(ePositionType positionType);
        void SetPosition(ePositionType positionType, Position position);
    }

    /// <summary>Keeps a position per position type.</summary>
    public class DefaultPositionAdapter : IPositionAdapter
    {
        private readonly Dictionary<ePositionType, Position> _positions = new Dictionary<ePositionType, Position>();

        public Position GetPosition(ePositionType positionType) => _positions.TryGetValue(positionType, out var p) ? p : new Position();

        public void SetPosition(ePositionType positionType, Position position) => _positions[positionType] = position;
    }

    /// <summary>A motion per recipe item; the recipe is loaded before a manager is built over it.</summary>
    public class MotionManager<T>
    {
        private readonly Dictionary<T, IMotion> _motions = new Dictionary<T, IMotion>();

        public MotionManager() { VisionRecipeManager.EnsureLoaded(); }

        public void SetMotion(T key, IMotion motion) => _motions[key] = motion;

        public IMotion GetMotion(T key) => _motions.TryGetValue(key, out var m) ? m : null;

        public IEnumerable<T> Keys => _motions.Keys;
    }

    public class PositionManager<T>
    {
        private readonly Dictionary<T, IPositionAdapter> _adapters = new Dictionary<T, IPositionAdapter>();

        public PositionManager() { VisionRecipeManager.EnsureLoaded(); }

        public void SetAdapter(T key, IPositionAdapter adapter) => _adapters[key] = adapter;

        public IPositionAdapter GetAdapter(T key) => _adapters.TryGetValue(key, out var a) ? a : null;
    }

    /// <summary>Sequence node handlers a machine gives the framework's sequences, by node name.</summary>
    public abstract class SeqAdapter
    {
        protected Logger _logger;
        private readonly Dictionary<string, Func<SequenceContext, string, SequenceActionResult, SequenceActionResult>> _actions = new Dictionary<string, Func<SequenceContext, string, SequenceActionResult, SequenceActionResult>>();
        private readonly Dictionary<string, Func<SequenceContext, string, ICollection<string>, SequenceActionResult, string>> _decisions = new Dictionary<string, Func<SequenceContext, string, ICollection<string>, SequenceActionResult, string>>();

        protected SeqAdapter(string logTag)
        {
            _logger = new Logger(logTag);
        }

        public void SetActionNode(string nodeId, Func<SequenceContext, string, SequenceActionResult, SequenceActionResult> action) => _actions[nodeId] = action;

        public void SetDeicisionNode(string nodeId, Func<SequenceContext, string, ICollection<string>, SequenceActionResult, string> decision) => _decisions[nodeId] = decision;

        public Func<SequenceContext, string, SequenceActionResult, SequenceActionResult> GetActionNode(string nodeId) => _actions.TryGetValue(nodeId, out var a) ? a : null;
    }

    /// <summary>The sequence adapter of each sub-system; a later SetAdapter for the same sub-system replaces the earlier.</summary>
    public class MachineSeqManager
    {
        private readonly Dictionary<SubSysInfo, SeqAdapter> _adapters = new Dictionary<SubSysInfo, SeqAdapter>();

        public void SetAdapter(SubSysInfo subSysInfo, SeqAdapter adapter) => _adapters[subSysInfo] = adapter;

        public SeqAdapter GetAdapter(SubSysInfo subSysInfo) => _adapters.TryGetValue(subSysInfo, out var a) ? a : null;
    }

    /// <summary>
    /// The machine's pattern manager. Its GetWindow(PatternAgentBase, PatternInfo, object, FovInfo) returns a WPF
    /// Window, so it is not an interface member here: under Mono a virtual method with a WPF type in its signature
    /// stops the whole class from loading. PatternAgentBase finds it by name.
    /// </summary>
    public interface IMachinePattern
    {
        List<ePatternType> GetMachinePatternTypes();
        IPatternFinder GetPattern(PatternInfo patternInfo);
    }

    public class EquipAdapter
    {
        public static EquipAdapter Instance { get; } = new EquipAdapter();

        public MachineSeqManager MachineSeqManager { get; set; }
        public IEquipMode EquipMode { get; set; }
        public IEquipTrigger EquipTrigger { get; set; }
        public IVisionSetup VisionSetup { get; set; }
        public IVisionAlarm VisionAlarm { get; set; }
        public MotionManager<FovInfo> TeachingMotionManager { get; set; }
        public MotionManager<SubSysInfo> AlignMotionManager { get; set; }
        public PositionManager<FovInfo> PositionManager { get; set; }
        public IMachinePattern MachinePatternManager { get; set; }
    }
}
