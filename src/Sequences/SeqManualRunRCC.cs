/*
 * Runs one manual RCC pass as a straight chain of four steps. Sequence_Enter takes the screen's
 * scout parameters and hands the flying scout its init param. The scout subsequence captures the
 * field image. GeneratePath turns that image and the recipe's RCC arc into pixel terms, finds the
 * edge and builds the path. Complete reports the outcome. Success travels between steps only
 * through the context value under KEY_SEQUENCE_RESULT: it is put false on entry and set true only
 * after GeneratePath publishes its result.
 */
using System.Collections.Generic;
using Aurora.Api;
using AuroraLaserScanner;
using CoreUnit.Control.UserControl.Canvas;
using Matrox.MatroxImagingLibrary;
using OpenCvSharp;
using WeldingCommon.Data;
using WeldingCommon.Utils;
using WeldingCommon.Vision.WeldingObjectGenerator;
using WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary;

namespace WeldingCommon.Sequences
{
    /// <summary>
    /// The RCC screen's manual run: the flying scout takes the field image, then the edge around the recipe's RCC
    /// arc is found in it and the weld path generated from it, as the screen's Edge Detect and Generate Object do.
    /// The image and the path list go out on the event "SeqManualRunRCC" (UpdateManualRunResult).
    /// </summary>
    public class SeqManualRunRCC
    {
        #region Sequence Action ID
        private const string SEQ_ENTER = "[SeqManualRunRCC] SEQ_ENTER";
        private const string SEQ_FLYING_SCOUT = "[SeqManualRunRCC] Flying Scout";
        private const string SEQ_GENERATE_PATH = "[SeqManualRunRCC] Generate Path";
        private const string SEQ_COMPLETE = "[SeqManualRunRCC] SEQ_COMPLETE";
        #endregion Sequence Action ID

        /// <summary>
        /// Context key read by Complete; Sequence_Enter writes false and only a fully successful
        /// GeneratePath writes true.
        /// </summary>
        private const string KEY_SEQUENCE_RESULT = "KEY_SEQUENCE_RESULT_SeqManualRunRCC";

        private static readonly Logger Log = new Logger("SeqManualRunRCC");

        /// <summary>
        /// Set by Sequence_Enter and read by GeneratePath on the same instance, so Enter has to
        /// have run first.
        /// </summary>
        private ScoutSeqParams _ScoutSeqParams = null;
        private Settings.SystemParameter _SystemParameter = null;

        public SequenceBuilder Builder()
        {
            var builder = new SequenceBuilder(1000, true, Aurora.Api.LogLevel.Info);

            builder.AddAction(SEQ_ENTER, Sequence_Enter);
            builder.AddSubsequence(SEQ_FLYING_SCOUT, new SeqScoutFlyingVision().Builder());
            builder.AddAction(SEQ_GENERATE_PATH, GeneratePath);
            builder.AddAction(SEQ_COMPLETE, Complete);

            // The order matters: GeneratePath reads the image the scout leaves in the processing
            // welding data and the fields Enter filled.
            builder.Flows(
                builder.Init
                > builder[SEQ_ENTER]
                > builder[SEQ_FLYING_SCOUT]
                > builder[SEQ_GENERATE_PATH]
                > builder[SEQ_COMPLETE]
                > builder.Final
            );

            return builder;
        }

        /// <summary>
        /// Takes the screen's ScoutSeqParams and hands the flying scout its own parameters.
        /// </summary>
        private SequenceActionResult Sequence_Enter(SequenceContext context, string id, SequenceActionResult param)
        {
            // "as" yields null for a missing or differently typed Param, which the check below
            // catches.
            _ScoutSeqParams = param.Param as ScoutSeqParams;
            _SystemParameter = context.GetSetting<Settings.SystemParameter>(CommonSettingIds.SystemParameter);
            // Written before the null check, so the flag already reads false when this step stops
            // early.
            context.PutValue(KEY_SEQUENCE_RESULT, false);
            if (_ScoutSeqParams == null)
            {
                Log.E("ScoutSeqParams is not given.", nameof(Sequence_Enter));
                return null;
            }

            // This result's Param is what the scout subsequence starts from.
            return SequenceAction.Ok(new SeqScoutFlyingVision_InitParam()
            {
                IsRealTimeScout = false,
                ScoutSeqParams = _ScoutSeqParams,
                WeldingScannerListNo = eListNo.List3,
                SequenceAutoRunCount = 0
            });
        }

        /// <summary>
        /// The scout's field image, the edge around the recipe's RCC arc and the path generated from it.
        /// </summary>
        private SequenceActionResult GeneratePath(SequenceContext context, string id, SequenceActionResult param)
        {
            // A missing Param, another type or an unsuccessful scout all log and return Ok with
            // the flag still false.
            if (!(param.Param is SeqScoutFlyingVision_OutParam scout && scout.Success))
            {
                Log.E("Flying scout is failed.", nameof(GeneratePath));
                return SequenceAction.Ok();
            }

            Arc baseArc = null;
            // Only layer 0 of the teaching canvas is searched, and the first arc flagged RCCArc is
            // taken. GetMainPage is null until the teaching screen has set its page.
            foreach (IDrawObject item in CommonHelper.GetMainPage().ScannerCanvasCtrlTeaching.Model.Layers[0].Objects)
            {
                if (item is Arc arc && arc.RCCArc)
                {
                    baseArc = arc;
                    break;
                }
            }
            if (baseArc == null)
            {
                Log.E("RCC Arc Unit is not in Recipe.", nameof(GeneratePath));
                return SequenceAction.Ok();
            }

            // The field image as a BGR Mat (the scout leaves it in the processing welding data).
            MIL_ID fieldImage = Status.GetProcessingWeldingData().ScannerFiledImage;
            int width = (int)MIL.MbufInquire(fieldImage, MIL.M_SIZE_X, (System.IntPtr)MIL.M_NULL);
            int height = (int)MIL.MbufInquire(fieldImage, MIL.M_SIZE_Y, (System.IntPtr)MIL.M_NULL);
            // Three bytes per pixel matches M_PACKED_BGR24, e.g. 1280x1024 gives 3,932,160 bytes.
            // The copy into a freshly allocated CV_8UC3 Mat works because its rows are contiguous
            // with width*3 bytes each.
            byte[] imageBuffer = new byte[width * height * 3];
            MIL.MbufGetColor(fieldImage, MIL.M_PACKED_BGR24, MIL.M_ALL_BANDS, imageBuffer);
            Mat image = new Mat(height, width, MatType.CV_8UC3);
            System.Runtime.InteropServices.Marshal.Copy(imageBuffer, 0, image.Data, imageBuffer.Length);

            // Recipe mm to image pixels, as the screen's Edge Detect does.
            Settings.SystemParameter p = _SystemParameter;
            // Recipe millimetres to pixels from the image centre. With X 0.5, CameraPixelSize 5,
            // LensMagnification 2 and width 1000: 0.5*1000/5*2 + 500 = 700. Y is negated because
            // image rows grow downward. width/2 is integer division, and the int cast truncates.
            int centerX = (int)(baseArc.Center.X * 1000 / p.CameraPixelSize * p.LensMagnification + width / 2);
            int centerY = (int)(-baseArc.Center.Y * 1000 / p.CameraPixelSize * p.LensMagnification + height / 2);
            // Uses the system parameter Radius, not the arc's own radius: Radius 1 with the same
            // factors gives 1*2/5*1000 = 400 pixels.
            int radiusPixel = (int)(p.Radius * p.LensMagnification / p.CameraPixelSize * 1000);

            // The scale is the reciprocal in millimetres per pixel: 5/2/1000 = 0.0025, i.e. 400
            // pixels per millimetre as above.
            var generator = new ObjectGenerator(width, height, p.CameraPixelSize / p.LensMagnification / 1000.0, 0, 0);
            // On failure the flag stays false; contour is used only after a true return.
            if (!generator.FindEdge(image, radiusPixel, p.Margin, p.PointNum, p.CVThreshold, centerX, centerY,
                                    p.CVShrinkPixel, p.CVShrinkPixel2, p.CVShrinkPixel3, p.CVShrinkPixel4,
                                    p.DetectPointPercent, out Point[][] contour))
            {
                Log.E("Detect Edge is failed.", nameof(GeneratePath));
                return SequenceAction.Ok();
            }

            // The base arc and the contour are loaded before CalculateAutoPath runs, and
            // GetAutoPath is read after it.
            generator.SetBaseArc(baseArc);
            generator.SetPolygonFromList(contour);
            generator.CalculateAutoPath(p.dMergeDist, p.nMaxArcRadius, p.nLineTolerance, p.nArcTolerance);
            generator.GetAutoPath(out List<PathItem> pathList);

            // The Mat goes out inside the event and is not disposed here. The flag turns true only
            // after Publish returns.
            context.EventPublisher.Publish(new EventMessage(context.SequenceId, "SeqManualRunRCC", new UpdateManualRunResult(image, pathList)));
            context.PutValue(KEY_SEQUENCE_RESULT, true);
            return SequenceAction.Ok();
        }

        private SequenceActionResult Complete(SequenceContext context, string id, SequenceActionResult param)
        {
            // If the key were absent, result would stay at its default, false.
            context.TryGetValue(KEY_SEQUENCE_RESULT, out bool result);
            Log.I($"SeqManualRunRCC Complete : {result}", nameof(Complete));
            return SequenceAction.Ok(new SeqManualRunRCC_OutParam() { Success = result });
        }
    }

    /// <summary>
    /// Adds no members; Success comes from OutParam.
    /// </summary>
    public class SeqManualRunRCC_OutParam : OutParam
    {
    }
}
