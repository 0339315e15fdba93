// Stand-in for the vision framework parts the sequences use (VisionCommon camera agents and their manager, camera
// displays, FOV pattern agents, pattern results' status and fixture, display types; MIL's MbufCopyClip): an agent
// drives the camera device its FOV names, a display keeps the graphics drawn on it, a pattern agent finds with the
// finder the pattern info names (PatternAgentBase.GetPatternFinder).
using System.Collections.Generic;
using System.Linq;
using Matrox.MatroxImagingLibrary;

namespace VisionCommon
{
    public enum eDisplayType { Cross, SCOUT, ScoutNormal, AutoRun, CalibrationView, ChildImage, FOV, LineGrab, Manual, RCC }

    public enum eFoundStatus { NotFound, Found }

    public class FixtureResult
    {
        public DoublePoint Origin { get; set; } = new DoublePoint();
    }

    public class ProcPatternInfo { }

    public partial class PatternResult
    {
        public eFoundStatus Status => IsFound ? eFoundStatus.Found : eFoundStatus.NotFound;

        // The found position (pixels) as the fixture's origin.
        public object MoreInfo => new FixtureResult { Origin = Position };
    }

    public partial class FovInfo
    {
        public SubSysInfo ToSubSysInfo() => new SubSysInfo { UnitId = UnitId, SubSysId = SubSysId };
    }

    public partial class FovRecipe
    {
        public List<PatternInfo> MainPatterns { get; set; } = new List<PatternInfo>();
    }

    public static class PatternAgentExtensions
    {
        public static List<PatternInfo> GetMainPatterns(this PatternAgentBase agent, FovInfo fovInfo)
            => VisionRecipeManager.GetFovRecipe(fovInfo)?.MainPatterns ?? new List<PatternInfo>();

        public static PatternResult Find(this PatternAgentBase agent, PatternInfo patternInfo, object image, ICameraDisplay cameraDisplay)
            => agent.GetPatternFinder(patternInfo)?.Find(image) ?? new PatternResult();

        public static void Draw(this PatternAgentBase agent, PatternInfo patternInfo, PatternResult result, ICameraDisplay cameraDisplay, bool isFixturePattern)
            => agent.GetPatternFinder(patternInfo)?.Draw(result, cameraDisplay, isFixturePattern);

        public static void ClearAllGraphics(this ICameraDisplay cameraDisplay) => (cameraDisplay as SequenceCameraDisplay)?.Graphics.Clear();
    }

    public class SubSysPatternAgent : PatternAgentBase { }

    // One pattern agent per sub-system.
    public static class FovPatternAgentManager
    {
        private static readonly Dictionary<string, PatternAgentBase> _Agents = new Dictionary<string, PatternAgentBase>();

        public static PatternAgentBase GetAgent(SubSysInfo subSysInfo)
        {
            string key = $"{subSysInfo.UnitId}/{subSysInfo.SubSysId}";
            lock (_Agents)
                return _Agents.TryGetValue(key, out var agent) ? agent : _Agents[key] = new SubSysPatternAgent();
        }
    }

    // A display that keeps what is drawn on it and the image it shows.
    public class SequenceCameraDisplay : ICameraDisplay
    {
        public List<object> Graphics { get; } = new List<object>();
        public object Image { get; set; }
    }

    // One display per FOV and display type.
    public static class CameraDisplayManager
    {
        private static readonly Dictionary<string, ICameraDisplay> _Displays = new Dictionary<string, ICameraDisplay>();

        public static ICameraDisplay GetDisplay(FovInfo fovInfo, eDisplayType displayType)
        {
            string key = $"{fovInfo?.Name}/{displayType}";
            lock (_Displays)
                return _Displays.TryGetValue(key, out var display) ? display : _Displays[key] = new SequenceCameraDisplay();
        }
    }

    // Drives the camera device the FOV names (FovInfo.CamId) in the host's device manager.
    public class CameraAgentBase
    {
        public CameraAgentBase(CameraBase camera) { Camera = camera; }

        public CameraBase Camera { get; }

        public object CloneImageBuffer() => Camera.CloneImageBuffer();
        public void StopLive() => Camera.StopLive();
        public void StartLive(ICameraDisplay cameraDisplay) => Camera.StartLive(cameraDisplay);
        public int GrabSync(ICameraDisplay cameraDisplay, ref object image) => Camera.GrabSync(cameraDisplay, ref image);
        public int StartFlying(FovInfo fovInfo) => Camera.StartFlying(fovInfo);
        public int StopFlying() => Camera.StopFlying();
        public object GetParentImage() => Camera.GetParentImage();
    }

    public static class CameraAgentManager
    {
        public static CameraAgentBase GetCameraAgent(FovInfo fovInfo)
            => VisionEnv.AuroraEnv?.DeviceManager[fovInfo.CamId] is CameraBase camera ? new CameraAgentBase(camera) : null;
    }
}

namespace Matrox.MatroxImagingLibrary
{
    public static partial class MIL
    {
        // Copies the whole source buffer into the destination at (offX, offY), clipped to the destination.
        public static void MbufCopyClip(MIL_ID srcBufId, MIL_ID destBufId, MIL_INT offX, MIL_INT offY)
        {
            SimBuffer src = Get(srcBufId), dst = Get(destBufId);
            int ox = (int)(long)offX, oy = (int)(long)offY;
            for (int b = 0; b < dst.Bands; b++)
                for (int y = 0; y < src.Height; y++)
                    for (int x = 0; x < src.Width; x++)
                    {
                        int dx = x + ox, dy = y + oy;
                        if (dx < 0 || dy < 0 || dx >= dst.Width || dy >= dst.Height) continue;
                        int sb = b < src.Bands ? b : 0;
                        dst.SetPixel(b, dx, dy, src.GetPixel(sb, x, y));
                    }
        }
    }
}
