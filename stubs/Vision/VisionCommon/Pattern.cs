// Stand-in for the vision framework's pattern types (VisionCommon.PatternInfo, IPatternFinder, PatternBase,
// PatternAgentBase, ROI, PatternResult, ICameraDisplay, IPatternSettingWindow): a pattern agent creates the
// finder a pattern info names (a machine pattern class by its name) and its setting window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VisionCommon
{
    public enum ePatternType { MilModel, MilPattern, Machine }

    public partial class PatternInfo
    {
        public string PatternId { get; set; }
        public ePatternType PatternType { get; set; } = ePatternType.Machine;
        /// <summary>For machine patterns: the class name of the finder (e.g. MachinePattern_A).</summary>
        public string PatternClass { get; set; }
        public string FovId { get; set; }
    }

    public partial class ROI
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public interface IRunParam { }

    public partial class PatternResult
    {
        public bool IsFound { get; set; }
        public DoublePoint Position { get; set; } = new DoublePoint();
        public double Angle { get; set; }
        public double Score { get; set; }
    }

    public interface ICameraDisplay { }

    public interface IPatternFinder
    {
        string GetPatternFilePath();
        int Load();
        int Save();
        int Create();
        int Remove();
        ROI GetFindROI();
        int SetFindROI(ROI findRoi);
        IRunParam GetRunParam();
        int SetRunParam(IRunParam runParam);
        PatternResult Find(object image);
        PatternResult Find(object image, ROI findRoi);
        PatternResult GetNotFoundPatternResult();
        object GetTool();
        void Draw(PatternResult patternResult, ICameraDisplay cameraDisplay, bool isFixturePattern = false);
        Bitmap GetThumbnail();
    }

    public abstract class PatternBase { }

    public interface IPatternSettingWindow
    {
        string WINDOW_TITLE { get; }
        void SetTitle();
        void ResetPosition();
    }

    /// <summary>Finds module classes by name in the loaded assemblies.</summary>
    public static class TypeFinder
    {
        public static Type Find(string className, Type baseType)
        {
            if (string.IsNullOrEmpty(className)) return null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                var type = types.FirstOrDefault(t => (t.Name == className || t.FullName == className) && baseType.IsAssignableFrom(t) && !t.IsAbstract);
                if (type != null) return type;
            }
            return null;
        }
    }

    /// <summary>Creates and keeps the pattern finders of the patterns it is given.</summary>
    public abstract class PatternAgentBase
    {
        private readonly Dictionary<string, IPatternFinder> _finders = new Dictionary<string, IPatternFinder>();

        /// <summary>The finder of a pattern: a machine pattern class named by the pattern info, or the machine's pattern manager.</summary>
        public IPatternFinder GetPatternFinder(PatternInfo patternInfo)
        {
            if (_finders.TryGetValue(patternInfo.PatternId, out var finder)) return finder;

            if (patternInfo.PatternType == ePatternType.Machine)
            {
                Type type = TypeFinder.Find(patternInfo.PatternClass, typeof(IPatternFinder));
                if (type != null) finder = (IPatternFinder)Activator.CreateInstance(type, patternInfo);
            }
            finder ??= EquipAdapter.Instance.MachinePatternManager?.GetPattern(patternInfo);
            if (finder != null) _finders[patternInfo.PatternId] = finder;
            return finder;
        }

        /// <summary>The setting window of a machine pattern: the class named "{PatternClass}_SettingWindow", or the pattern manager's.</summary>
        public System.Windows.Window GetSettingWindow(PatternInfo patternInfo, object cameraDisplay, FovInfo fovInfo)
        {
            Type type = TypeFinder.Find(patternInfo.PatternClass + "_SettingWindow", typeof(System.Windows.Window));
            if (type != null) return (System.Windows.Window)Activator.CreateInstance(type, this, patternInfo, cameraDisplay, fovInfo);
            object manager = EquipAdapter.Instance.MachinePatternManager;
            return manager?.GetType().GetMethod("GetWindow")?.Invoke(manager, new object[] { this, patternInfo, cameraDisplay, fovInfo }) as System.Windows.Window;
        }
    }
}
