// Stand-in for the vision framework's MIL pattern agents (MilPattern.FovPatternAgentFactory, CamPatternAgentFactory):
// one pattern agent per FOV (and per camera when camera patterns are used), which creates the finders and setting
// windows of the patterns the recipe names.
using System.Collections.Generic;
using VisionCommon;

namespace MilPattern
{
    public class FovPatternAgent : PatternAgentBase
    {
        public FovPatternAgent(FovInfo fovInfo) { FovInfo = fovInfo; }
        public FovInfo FovInfo { get; }
    }

    public class CamPatternAgent : PatternAgentBase
    {
        public CamPatternAgent(string camId) { CamId = camId; }
        public string CamId { get; }
    }

    public static class FovPatternAgentFactory
    {
        private static readonly Dictionary<FovInfo, FovPatternAgent> _agents = new Dictionary<FovInfo, FovPatternAgent>();

        public static void Register()
        {
            _agents.Clear();
            foreach (FovInfo fovInfo in VisionRecipeManager.GetFovInfos())
                _agents[fovInfo] = new FovPatternAgent(fovInfo);
        }

        public static FovPatternAgent GetAgent(FovInfo fovInfo) => _agents.TryGetValue(fovInfo, out var a) ? a : null;
    }

    public static class CamPatternAgentFactory
    {
        private static readonly Dictionary<string, CamPatternAgent> _agents = new Dictionary<string, CamPatternAgent>();

        public static void Register()
        {
            _agents.Clear();
            foreach (VisionDeviceDef def in VisionSettingManager.VisionSetting.Cameras)
                _agents[def.DeviceId] = new CamPatternAgent(def.DeviceId);
        }

        public static CamPatternAgent GetAgent(string camId) => _agents.TryGetValue(camId, out var a) ? a : null;
    }
}
