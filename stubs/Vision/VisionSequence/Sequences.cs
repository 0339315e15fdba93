// Stand-in for the vision framework's sequences (VisionSequence.*): the align process (grab on each pattern's FOV
// camera, find with the pattern finder the recipe names, run the machine's sequence node, align with the aligner the
// recipe names), the manual grab-and-find, and the setup and inspection sequences, each going over the recipes that
// enable it. They are built on the host's sequence engine.
using System.Collections.Generic;
using System.Linq;
using Aurora;
using Aurora.Api;
using MilPattern;
using VisionAligner;
using VisionCommon;

namespace VisionSequence
{
    internal static class VisionSeq
    {
        /// <summary>Init > action > Final.</summary>
        public static SequenceBuilder Single(string actionId, System.Func<SequenceContext, string, SequenceActionResult, SequenceActionResult> action)
        {
            var builder = new SequenceBuilder();
            builder.AddAction(actionId, action);
            builder.Flows(builder.Init > builder[actionId] > builder.Final);
            return builder;
        }

        /// <summary>Grabs on the FOV's camera (when it is activated) and finds the pattern in the image.</summary>
        public static PatternResult GrabFind(IAuroraEnvironment env, PatternInfo patternInfo)
        {
            FovInfo fovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault(f => f.Name == patternInfo.FovId);
            IPatternFinder finder = (fovInfo == null ? null : FovPatternAgentFactory.GetAgent(fovInfo))?.GetPatternFinder(patternInfo);
            if (finder == null) return null;
            object image = null;
            if (fovInfo.CamId != null && env?.DeviceManager[fovInfo.CamId] is CameraBase camera && camera.IsActivated)
                camera.GrabSync(null, ref image);
            return finder.Find(image);
        }
    }
}

namespace VisionSequence.Aligner
{
    public static class AlignProcSeqManager
    {
        public static void RegisterSeq(IAuroraEnvironment auroraEnv, SequenceRegister register)
        {
            var builder = new SequenceBuilder();
            builder.AddAction("FindPatterns", (ctx, id, param) =>
            {
                string alignId = param?.Param as string;
                SubSysInfo subSys = null;
                AlignRecipe alignRecipe = null;
                foreach (SubSysInfo s in VisionRecipeManager.GetUnitIds().SelectMany(VisionRecipeManager.GetSubSysInfos))
                {
                    alignRecipe = VisionRecipeManager.GetSubSysRecipe(s).AlignRecipes.FirstOrDefault(a => alignId == null || a.AlignId == alignId);
                    if (alignRecipe != null) { subSys = s; break; }
                }
                if (alignRecipe == null) throw new System.InvalidOperationException($"No align recipe {alignId}");
                var points = new List<DoublePoint>();
                foreach (PatternInfo patternInfo in alignRecipe.Patterns)
                {
                    PatternResult result = VisionSeq.GrabFind(auroraEnv, patternInfo)
                        ?? throw new System.InvalidOperationException($"No pattern finder for {patternInfo.PatternId}");
                    points.Add(result.Position);
                }
                ctx.PutValue("AlignRecipe", alignRecipe);
                ctx.PutValue("SubSysInfo", subSys);
                ctx.PutValue("MeaPoints", points);
                return SequenceAction.Ok();
            });
            builder.AddAction("MachineNode", (ctx, id, param) =>
            {
                ctx.TryGetValue("SubSysInfo", out SubSysInfo subSys);
                var node = EquipAdapter.Instance.MachineSeqManager?.GetAdapter(subSys)?.GetActionNode("TestActionNode");
                return node == null ? SequenceAction.Ok() : node(ctx, "TestActionNode", param);
            });
            builder.AddAction("Align", (ctx, id, param) =>
            {
                ctx.TryGetValue("AlignRecipe", out AlignRecipe alignRecipe);
                ctx.TryGetValue("SubSysInfo", out SubSysInfo subSys);
                ctx.TryGetValue("MeaPoints", out List<DoublePoint> points);
                AlignMode aligner = AlignerFactory.GetAligner(alignRecipe.AlignId)
                    ?? AlignerFactory.Create(new AlignInfo { AlignId = alignRecipe.AlignId, AlignerName = alignRecipe.AlignerName, AlignType = alignRecipe.AlignType, SubSysInfo = subSys })
                    ?? throw new System.InvalidOperationException($"No aligner {alignRecipe.AlignerName}");
                return SequenceAction.Ok(aligner.Align(points, alignRecipe.RefPoints));
            });
            builder.Flows(builder.Init > builder["FindPatterns"] > builder["MachineNode"] > builder["Align"] > builder.Final);
            register(VisionKeys.AlignProcSeqKey, builder, null);
        }
    }
}

namespace VisionSequence.Pattern
{
    public static class ManualGrabFindSeqManager
    {
        /// <summary>Grabs and finds the pattern given as the init parameter.</summary>
        public static void RegisterSeq(IAuroraEnvironment auroraEnv, SequenceRegister register)
        {
            register(VisionKeys.ManualGrabFindSeqKey, VisionSeq.Single("GrabFind",
                (ctx, id, param) => SequenceAction.Ok(VisionSeq.GrabFind(auroraEnv, param?.Param as PatternInfo))), null);
        }
    }
}

namespace VisionSequence.Setup
{
    /// <summary>Each setup sequence hands back the sub-systems or FOVs whose recipe enables it.</summary>
    public class SetupSeq_Calibration
    {
        public SequenceBuilder Builder(string seqKey) => VisionSeq.Single(seqKey, (ctx, id, p) => SequenceAction.Ok(SubSystems(r => r.SubSysSetupRecipe.CalSetupRecipe != null)));

        internal static List<SubSysInfo> SubSystems(System.Func<SubSysRecipe, bool> enabled)
            => VisionRecipeManager.GetUnitIds().SelectMany(VisionRecipeManager.GetSubSysInfos).Where(s => enabled(VisionRecipeManager.GetSubSysRecipe(s))).ToList();

        internal static List<FovInfo> Fovs(System.Func<FovRecipe, bool> enabled)
            => VisionRecipeManager.GetFovInfos().Where(f => enabled(VisionRecipeManager.GetFovRecipe(f))).ToList();
    }

    public class SetupSeq_CalSub
    {
        public SequenceBuilder Builder(string seqKey) => VisionSeq.Single(seqKey, (ctx, id, p) => SequenceAction.Ok(SetupSeq_Calibration.SubSystems(r => r.SubSysSetupRecipe.CalSetupRecipe != null)));
    }

    public class SetupSeq_AutoFocus
    {
        public SequenceBuilder Builder() => VisionSeq.Single(VisionKeys.AutoFocusSeqKey, (ctx, id, p) => SequenceAction.Ok(SetupSeq_Calibration.Fovs(r => r.FovSetupRecipe.AutoFocusRecipe != null)));
    }

    public class SetupSeq_CenterTuning
    {
        public SequenceBuilder Builder() => VisionSeq.Single(VisionKeys.CenterTuningSeqKey, (ctx, id, p) => SequenceAction.Ok(SetupSeq_Calibration.SubSystems(r => r.SubSysSetupRecipe.CenterTuningRecipe != null)));
    }

    public class SetupSeq_VisionRepeat
    {
        public SequenceBuilder Builder() => VisionSeq.Single(VisionKeys.VisionRepeatSeqKey, (ctx, id, p) => SequenceAction.Ok(SetupSeq_Calibration.Fovs(r => r.FovSetupRecipe.VisionRepeatRecipe != null)));
    }

    public class SetupSeq_DynamicRepeat
    {
        public SequenceBuilder Builder() => VisionSeq.Single(VisionKeys.VisionRepeatDynamicSeqKey, (ctx, id, p) => SequenceAction.Ok(SetupSeq_Calibration.Fovs(r => r.FovSetupRecipe.VisionRepeatRecipe != null)));
    }
}

namespace VisionSequence.Inspector
{
    /// <summary>Each inspection sequence hands back the align recipes (or sub-systems) whose recipe enables it.</summary>
    public class AttachInspSeq_C2_F4_MV
    {
        public SequenceBuilder Builder(string seqKey) => VisionSeq.Single(seqKey, (ctx, id, p) => SequenceAction.Ok(Setup.SetupSeq_Calibration.SubSystems(r => r.InspRecipe.AttachInspRecipe != null)));
    }

    public class InspSeq_BCR
    {
        public SequenceBuilder Builder(string seqKey) => VisionSeq.Single(seqKey, (ctx, id, p) => SequenceAction.Ok(AlignRecipes(a => a.InspParams.BarcodeEnabled)));

        internal static List<AlignRecipe> AlignRecipes(System.Func<AlignRecipe, bool> enabled)
            => VisionRecipeManager.GetUnitIds().SelectMany(VisionRecipeManager.GetSubSysInfos).SelectMany(s => VisionRecipeManager.GetSubSysRecipe(s).AlignRecipes).Where(enabled).ToList();
    }

    public class InspSeq_PatternExist
    {
        public SequenceBuilder Builder(string seqKey) => VisionSeq.Single(seqKey, (ctx, id, p) => SequenceAction.Ok(InspSeq_BCR.AlignRecipes(a => a.InspParams.PatternExistEnabled)));
    }
}
