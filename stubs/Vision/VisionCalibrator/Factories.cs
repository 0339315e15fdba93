// Stand-in for the vision framework's calibrator, coordinate converter, motion director and force-OK factories
// (VisionCalibrator.CalibratorFactory, CoordConverterFactory; VisionDirector.MotionDirectorFactory;
// VisionCommon.ForceOkHandlerFactory): each keeps what it registers for the FOVs and sub-systems of the recipe.
using System.Collections.Generic;
using Aurora.Api.Devices;
using VisionCommon;

namespace VisionCalibrator
{
    /// <summary>The calibration kept for one FOV.</summary>
    public class Calibrator
    {
        public Calibrator(FovInfo fovInfo) { FovInfo = fovInfo; }
        public FovInfo FovInfo { get; }
    }

    public static class CalibratorFactory
    {
        public static Dictionary<FovInfo, Calibrator> Calibrators { get; } = new Dictionary<FovInfo, Calibrator>();

        public static void Register()
        {
            Calibrators.Clear();
            foreach (FovInfo fovInfo in VisionRecipeManager.GetFovInfos())
                Calibrators[fovInfo] = new Calibrator(fovInfo);
        }
    }

    public static class CoordConverterFactory
    {
        public static List<SubSysInfo> SubSystems { get; } = new List<SubSysInfo>();

        public static void Register()
        {
            SubSystems.Clear();
            foreach (eUnitId unitId in VisionRecipeManager.GetUnitIds())
                SubSystems.AddRange(VisionRecipeManager.GetSubSysInfos(unitId));
        }
    }
}

namespace VisionDirector
{
    /// <summary>Directs each sub-system's align motion to the motion the machine gave for it.</summary>
    public static class MotionDirectorFactory
    {
        public static Dictionary<SubSysInfo, IMotion> Motions { get; } = new Dictionary<SubSysInfo, IMotion>();

        public static void Register()
        {
            Motions.Clear();
            var manager = EquipAdapter.Instance.AlignMotionManager;
            if (manager == null) return;
            foreach (SubSysInfo subSysInfo in manager.Keys)
                Motions[subSysInfo] = manager.GetMotion(subSysInfo);
        }
    }
}

namespace VisionCommon
{
    /// <summary>The controls a user may force OK in a warning popup, all enabled at registration.</summary>
    public static class ForceOkHandlerFactory
    {
        public static Dictionary<string, bool> Handlers { get; } = new Dictionary<string, bool>();

        public static void Register()
        {
            Handlers.Clear();
            foreach (eVisionAlarmCode code in System.Enum.GetValues(typeof(eVisionAlarmCode)))
                Handlers[code.ToString()] = true;
        }
    }
}
