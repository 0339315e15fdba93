// Stand-in for the vision framework parts the manual model finder uses (VisionCommon ImageManager, ImagePoint, ROI by
// centre and angle, PatternInfo.Clone, VisionRecipeManager.GetFovInfo, a pattern agent's GetPattern and Draw, a display's SetImage and
// ClearMeasureGraphics; MilPattern.ModelFinderRunParam): an
// image file is restored into a MIL buffer of the camera's system, a display keeps the image and the graphics drawn
// on it, a run parameter keeps its find region.
using Matrox.MatroxImagingLibrary;
using MilCommon;
using VisionCommon;

namespace VisionCommon
{
    public enum eGraphicToClear { All }

    public class ImagePoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial class ROI
    {
        public ROI() { }

        /// <summary>A region given by its centre, size and angle.</summary>
        public ROI(double centerX, double centerY, double width, double height, Angle angle)
        {
            X = centerX;
            Y = centerY;
            Width = width;
            Height = height;
            Angle = angle;
        }

        public Angle Angle { get; set; } = Angle.CreateWithDegree(0);
    }

    public static partial class VisionRecipeManager
    {
        /// <summary>The recipe's current entry for the FOV of that name (the one given when the recipe has none).</summary>
        public static FovInfo GetFovInfo(FovInfo fovInfo) => GetFovInfos().Find(f => f.Name == fovInfo?.Name) ?? fovInfo;
    }

    public partial class PatternInfo
    {
        public PatternInfo Clone() => (PatternInfo)MemberwiseClone();
    }

    public class ImageManager
    {
        /// <summary>The image file restored into a new buffer of the camera board's MIL system.</summary>
        public object LoadImage(string path, eBoardType boardType, int boardSlotPos)
        {
            MIL_ID image = MIL.M_NULL;
            return MIL.MbufRestore(path, MilEnvironment.Instance.GetSystem(boardType, boardSlotPos), ref image);
        }
    }

    public static class ModelFinderPatternExtensions
    {
        public static IPatternFinder GetPattern(this PatternAgentBase agent, PatternInfo patternInfo) => agent.GetPatternFinder(patternInfo);

        public static void Draw(this PatternAgentBase agent, PatternInfo patternInfo, PatternResult result, ICameraDisplay cameraDisplay)
            => agent.Draw(patternInfo, result, cameraDisplay, false);

        public static void SetImage(this ICameraDisplay cameraDisplay, MIL_ID image)
        {
            if (cameraDisplay is SequenceCameraDisplay display) display.Image = image;
        }

        public static void ClearMeasureGraphics(this ICameraDisplay cameraDisplay, eGraphicToClear toClear) => cameraDisplay.ClearAllGraphics();
    }
}

namespace MilPattern
{
    public class ModelFinderRunParam : IRunParam
    {
        public ROI FindRoi { get; set; } = new ROI();

        public ROI GetFindRoi() => FindRoi;

        public void SetFindROI(ROI roi) => FindRoi = roi;
    }
}
