/*
 * Checks the vision object generator on synthetic OpenCV images, mostly a white disc on black
 * whose edge is found and turned into welding paths and canvas objects. The shared helpers chain
 * the generator's calls in a fixed order: FindEdge, then SetBaseArc and SetPolygonFromList, then
 * CalculateAutoPath or CalculateAutoPathAngle, then GetAutoPath or
 * ConvertPathItemToDrawingObjects. Each later step reads the state the earlier ones leave in the
 * same generator instance. Ramp settings go through the static ScannerCanvasUserCtrl.ScannerParams
 * table, so every test that writes slot ParamNo shares that state. Other tests cover annulus
 * masking, CSV output, offset finding, contour shrinking from a table, and moving or rotating
 * drawing objects.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using OpenCvSharp;
using WeldingCommon.Vision.WeldingObjectGenerator;
using WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary;
using Xunit;
using Point = OpenCvSharp.Point;

namespace WeldingCommon.Tests
{
    // Needs OpenCV's native library (x64 only) beside the test assemblies.
    public class ObjectGeneratorTests
    {
        /// <summary>
        /// Slot in the static scanner parameter table that the base arcs here refer to through
        /// ScannerParamNo; it is static, so values written by one test stay visible to the others.
        /// </summary>
        private const int ParamNo = 5;

        // 1000 x 1000 px at 0.01 mm/px: the image centre is (0, 0) mm, Y up.
        private static ObjectGenerator NewGenerator() => new ObjectGenerator(1000, 1000, 0.01);

        /// <summary>
        /// Black 3-channel image of the generator's 1000 x 1000 size with a filled white circle;
        /// thickness -1 fills it, and (cx, cy) is column then row.
        /// </summary>
        private static Mat Disc(int cx, int cy, int r)
        {
            var img = new Mat(1000, 1000, MatType.CV_8UC3, Scalar.All(0));
            Cv2.Circle(img, new Point(cx, cy), r, Scalar.All(255), -1);
            return img;
        }

        /// <summary>
        /// Only the image, radius and expected centre vary between callers; every other FindEdge
        /// argument stays fixed so results compare across tests.
        /// </summary>
        private static bool FindDiscEdge(ObjectGenerator gen, Mat img, int radius, int cx, int cy, out Point[][] contour)
            => gen.FindEdge(img, radius, 20, 360, 50, cx, cy, 0, 0, 0, 0, 80, out contour);

        // The part: a disc of 2 mm radius at (0.6, 0.5) mm, and a recipe base arc on it from 0 degrees, sweeping
        // counter-clockwise, with 1 mm ramps in 0.25 mm steps from 40 % power.
        private static ObjectGenerator DetectedPart(out Point[][] contour, float sweep = 360)
        {
            var gen = NewGenerator();
            // Pixel (560, 450) is (0.6, 0.5) mm: (560 - 500) * 0.01 = 0.6 and, with Y up, (500 -
            // 450) * 0.01 = 0.5; 200 px radius is 2 mm.
            Assert.True(FindDiscEdge(gen, Disc(560, 450, 200), 200, 560, 450, out contour));
            // The slot is overwritten before SetBaseArc, so the arc's ScannerParamNo finds these
            // ramp values when paths are converted.
            ScannerCanvasUserCtrl.ScannerParams[ParamNo] = new ScannerParam { ArcRampingInterval = 0.25, RampingStartDist = 1, RampingEndDist = 1, RampingStartPower = 40, RampingEndPower = 40 };
            gen.SetBaseArc(new Arc { Center = new UnitPoint(0.6, 0.5), Radius = 2f, StartAngle = 0, SweepAngle = sweep, ScannerParamNo = ParamNo });
            gen.SetPolygonFromList(contour);
            return gen;
        }

        /// <summary>
        /// Returns the path list left by the last CalculateAutoPath or CalculateAutoPathAngle call
        /// on this generator.
        /// </summary>
        private static List<PathItem> Paths(ObjectGenerator gen)
        {
            gen.GetAutoPath(out List<PathItem> paths);
            return paths;
        }

        private static double Dist(double x, double y, double cx, double cy) => Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));

        private static List<IDrawObject> GeneratedObjects(ObjectGenerator gen)
        {
            // Uses the same path arguments as the path test, so the converted objects come from a
            // path already checked there.
            gen.CalculateAutoPath(30, 1000, 1, 3);
            gen.ConvertPathItemToDrawingObjects(0.05f, out List<IDrawObject> objs);
            return objs;
        }

        [Fact]
        public void FindEdge_OnDrawnDisc_FindsContourAndCentreInPixelsAndMm()
        {
            var gen = NewGenerator();

            Assert.True(FindDiscEdge(gen, Disc(560, 450, 200), 200, 560, 450, out Point[][] contour));

            // The points may be off by a few pixels because the drawn circle's edge is rasterised;
            // 198 to 203.5 px allows for that around the 200 px radius.
            Assert.InRange(contour[0].Length, 300, 360);
            Assert.All(contour[0], p => Assert.InRange(Dist(p.X, p.Y, 560, 450), 198, 203.5));
            Assert.InRange(gen.DetectedContourCenterPixel.X, 559, 561);
            Assert.InRange(gen.DetectedContourCenterPixel.Y, 449, 451);
            // These are the mm values traced under DetectedPart, compared to two decimal places.
            Assert.Equal(0.6, gen.DetectedContourCenter.X, 2);
            Assert.Equal(0.5, gen.DetectedContourCenter.Y, 2);
        }

        [Fact]
        public void FindEdge_CentreMissedOnTheFirstScanLines_IsFoundOnTheFifths()
        {
            // A small disc that the rows and columns at 1/3 and 2/3 miss, and a bright spot on the middle row
            // that spoils the first pass: only the scan lines at 2/5 and 3/5 find the centre.
            var img = Disc(500, 500, 120);
            // The rectangle covers columns 900 to 949 and rows 490 to 509, so it straddles row 500
            // but stays well clear of the disc, which ends at column 620.
            Cv2.Rectangle(img, new Rect(900, 490, 50, 20), Scalar.All(255), -1);
            var gen = NewGenerator();

            Assert.True(FindDiscEdge(gen, img, 120, 500, 500, out Point[][] contour));

            Assert.InRange(gen.DetectedContourCenterPixel.X, 499, 501);
            Assert.InRange(gen.DetectedContourCenterPixel.Y, 499, 501);
        }

        [Fact]
        public void MaskingImage_KeepsOnlyTheAnnulus()
        {
            var gen = NewGenerator();
            var white = new Mat(1000, 1000, MatType.CV_8UC3, Scalar.All(255));

            // The assertions trace radii of 1 and 2 mm: the centre (0 px) is black, points 150 px
            // away (1.5 mm) in two directions stay white, and a point 300 px away (3 mm) is black.
            // At takes row first, then column.
            Mat masked = gen.MaskingImage(white, 1.0, 2.0);

            Assert.Equal(0, masked.At<Vec3b>(500, 500).Item0);
            Assert.Equal(255, masked.At<Vec3b>(500, 650).Item0);
            Assert.Equal(255, masked.At<Vec3b>(350, 500).Item1);
            Assert.Equal(0, masked.At<Vec3b>(500, 800).Item2);
        }

        [Fact]
        public void CalculateAutoPath_FromDetectedContour_GivesJoinedArcsOnTheEdge()
        {
            var gen = DetectedPart(out _);

            gen.CalculateAutoPath(30, 1000, 1, 3);

            var paths = Paths(gen);
            Assert.True(paths.Count >= 4);
            Assert.All(paths, p => Assert.Equal(PathItem._PathType.Arc, p.GetPathType()));
            // Each item's index range must be non-empty and start where the previous one ended, so
            // the pieces join without gaps; each start must lie within a few pixels of the 200 px
            // edge.
            for (int i = 0; i < paths.Count; i++)
            {
                paths[i].GetStartEndIndex(out int start, out int end);
                Assert.True(end > start);
                if (i > 0) { paths[i - 1].GetStartEndIndex(out _, out int prevEnd); Assert.Equal(prevEnd, start); }
                paths[i].GetStart(out long x, out long y);
                Assert.InRange(Dist(x, y, 560, 450), 196, 203);
            }
            // It starts at the base arc's start (0 degrees: pixel (760, 450)).
            paths[0].GetStart(out long x0, out long y0);
            // 0 degrees on a 2 mm circle round (0.6, 0.5) mm is (2.6, 0.5) mm, which is pixel (500
            // + 260, 500 - 50) = (760, 450).
            Assert.InRange(Dist(x0, y0, 760, 450), 0, 20);
        }

        [Fact]
        public void CalculateAutoPathAngle_GivesNArcs_ForFullAndOverlappingBaseArcs()
        {
            // 400 degrees runs 40 degrees past a full turn; the same four arcs are expected as for
            // exactly 360.
            foreach (float sweep in new[] { 360f, 400f })
            {
                var gen = DetectedPart(out _, sweep);

                gen.CalculateAutoPathAngle(4);

                var paths = Paths(gen);
                Assert.Equal(4, paths.Count);
                // Starting prevEnd at 0 also requires the first arc to begin at contour index 0.
                int prevEnd = 0;
                foreach (var p in paths)
                {
                    Assert.Equal(PathItem._PathType.Arc, p.GetPathType());
                    p.GetStartEndIndex(out int start, out int end);
                    Assert.Equal(prevEnd, start);
                    Assert.True(end > start);
                    prevEnd = end;
                    p.GetCenter(out long cx, out long cy);
                    // Every arc must be centred within 5 px of the disc centre and have a radius
                    // within 5 px of 200 px.
                    Assert.InRange(Dist(cx, cy, 560, 450), 0, 5);
                    Assert.InRange(p.GetRadius(), 195u, 205u);
                }
            }
        }

        [Fact]
        public void ConvertPathItemToDrawingObjects_GivesArcsInMm_WithRampPowerRisingFromStartPower()
        {
            var gen = DetectedPart(out _);

            var objs = GeneratedObjects(gen);

            // Cast throws on any object that is not an Arc, so this line also requires every
            // generated object to be an arc.
            var arcs = objs.Cast<Arc>().ToList();
            Assert.All(arcs, a => Assert.True(a.MadebyRCC));
            // Each piece turns the short way along the part's edge, around the part's centre (mm).
            Assert.All(arcs, a => Assert.InRange(a.AbsSweepAngle, 0.01f, 60f));
            Assert.All(arcs, a => Assert.InRange(Dist(a.PF1.X, a.PF1.Y, 0.6, 0.5), 1.97, 2.03));
            // The pieces together cover the whole 2 mm circle: 2 * pi * 2 is about 12.57 mm,
            // compared to one decimal place.
            Assert.Equal(2 * Math.PI * 2, arcs.Sum(a => a.Length), 1);
            // Start ramp: 0.25 mm pieces from 40 % rising by 15 % each; full power after 1 mm; falling at the end.
            Assert.Equal(new[] { 0.4, 0.55, 0.7 }, arcs.Take(3).Select(a => Math.Round(a.RCC_PowerRatio, 2)));
            Assert.All(arcs.Take(3), a => Assert.Equal(0.25, a.Length, 3));
            Assert.Contains(arcs, a => a.RCC_PowerRatio == 1.0f);
            // The end ramp comes back down to RampingEndPower, 40 %.
            Assert.Equal(0.4, arcs.Last().RCC_PowerRatio, 2);
        }

        [Fact]
        public void CheckInterlockDrawingObjectPosition_AcceptsThePath_RefusesAnObjectOffTheRadius()
        {
            var gen = DetectedPart(out _);
            gen.SetInterlockProperties(0.1, 2.0, 0.3, 0.1);
            var objs = GeneratedObjects(gen);

            Assert.True(gen.CheckInterlockDrawingObjectPosition(objs));

            // Shifting object 5 by 0.3 mm in X takes it off the 2 mm edge, and the check must then
            // refuse the whole list.
            objs[5].Move(new UnitPoint(0.3, 0));
            Assert.False(gen.CheckInterlockDrawingObjectPosition(objs));
        }

        [Fact]
        public void SaveDrawingObjectsToCSV_WritesTheObjectsUnderTheDataPath()
        {
            var gen = DetectedPart(out _);
            var objs = GeneratedObjects(gen);
            // DATA_PATH comes from the test assembly's app config; the search below covers every
            // subdirectory under it.
            string dataPath = Path.GetFullPath(ConfigurationManager.AppSettings.Get("DATA_PATH"));
            // A random mode name keeps files from earlier runs out of the match, so Single can
            // expect exactly one file.
            string mode = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);

            Assert.True(gen.SaveDrawingObjectsToCSV(objs, mode));

            string file = Directory.GetFiles(dataPath, "*" + mode + "_*.csv", SearchOption.AllDirectories).Single();
            string[] lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToArray();
            // One header line plus one line per object, with blank lines dropped before counting.
            Assert.Equal(objs.Count + 1, lines.Length);
            Assert.StartsWith("Index,No,Line_P1X", lines[0]);
        }

        [Fact]
        public void FindOffset_ShiftedCopy_GivesTheShift()
        {
            // A round part with a tab, on a grey background; the copy is shifted by (+40, -25) px.
            Func<int, int, Mat> part = (dx, dy) =>
            {
                // The tab spans columns 850 to 950 and the main disc ends at column 800, so the
                // bright area forms two separate blobs, matching the two contours expected.
                // Without the tab a lone disc would have no orientation to measure.
                var img = new Mat(1000, 1400, MatType.CV_8UC3, Scalar.All(30));
                Cv2.Circle(img, new Point(600 + dx, 500 + dy), 200, Scalar.All(220), -1);
                Cv2.Circle(img, new Point(900 + dx, 500 + dy), 50, Scalar.All(220), -1);
                return img;
            };
            var gen = NewGenerator();

            // The reference run starts from the nominal centre (600, 500); its f_X, f_Y and
            // theta_offset are fed to the second call so the shift is measured against it.
            var reference = gen.FindOffset(part(0, 0), 100, 600, 500, 0, out _, "Vallerix");
            var shifted = gen.FindOffset(part(40, -25), 100, reference.f_X, reference.f_Y, reference.theta_offset, out Point[][] contours, "Vallerix");

            Assert.InRange(reference.x_offset, -2, 2);
            // Offsets are in pixels: about (+40, -25) within 2 px, and the angle stays near zero
            // because the copy is only moved, not turned.
            Assert.InRange(shifted.x_offset, 38, 42);
            Assert.InRange(shifted.y_offset, -27, -23);
            Assert.InRange(shifted.theta, -0.01, 0.01);
            Assert.Equal(2, contours.Length);
        }

        [Fact]
        public void ShrinkPixelContourCSV_TakesEachPointsOffsetFromTheTableRowAtItsAngle()
        {
            // Points at 0, 90, 180 and 270 degrees, 100 px round (500, 500); the table has a row a degree,
            // offset a tenth of its angle in px: 0, 9, 18 and 27 px.
            var contour = new[] { new Point(600, 500), new Point(500, 600), new Point(400, 500), new Point(500, 400) };
            // Rows 0 to 359 hold angle i and offset i / 10, so the row index equals the angle in
            // degrees.
            double[] theta = new double[36000], offset = new double[36000];
            for (int i = 0; i < 360; i++) { theta[i] = i; offset[i] = i / 10.0; }

            // Traced: (500, 600) sits at 90 degrees, offset 9, radius 100 - 9 = 91, so Y = 591;
            // (400, 500) at 180 degrees gives X = 500 - 82 = 418; (500, 400) at 270 degrees gives
            // Y = 500 - 73 = 427. The point at 0 degrees has offset 0.
            Point[] shrunk = NewGenerator().ShrinkPixelContourCSV(contour, theta, offset)[0];

            Assert.InRange(shrunk[1].Y, 590, 591);
            Assert.InRange(shrunk[2].X, 417, 418);
            Assert.InRange(shrunk[3].Y, 426, 427);
        }

        [Fact]
        public void ReplaceRCCObject_MovesAGroupByTheCentreGapButNotTheGeneratedPathInIt()
        {
            var gen = NewGenerator();
            ScannerCanvasUserCtrl.ScannerParams[ParamNo] = new ScannerParam { ArcRampingInterval = 0.25 };
            gen.SetBaseArc(new Arc { Center = new UnitPoint(0, 0), Radius = 2f, StartAngle = 0, SweepAngle = 360, ScannerParamNo = ParamNo });
            // The centre gap is the detected centre minus the base arc centre, (1, 0) - (0, 0) =
            // +1 mm in X.
            gen.DetectedContourCenter = new UnitPoint(1, 0);
            var rcc = new Arc { Center = new UnitPoint(0, 0), Radius = 2f, StartAngle = 0, SweepAngle = 360, ScannerParamNo = ParamNo, RCCArc = true };
            var other = new Line(new UnitPoint(0, 3), new UnitPoint(1, 3), 0.05f, System.Drawing.Color.Blue);
            var source = new List<IDrawObject> { new Group { SubObjects = new List<IDrawObject> { rcc, other } } };
            var generated = new List<IDrawObject> { new Line(new UnitPoint(3, 0), new UnitPoint(3, 1), 0.05f, System.Drawing.Color.Blue) };

            // The RCC arc inside the group is expected to become a nested group holding the
            // generated line, while the group's other member is moved by the gap.
            Assert.Equal(0, gen.ReplaceRCCObject(source, generated));

            var group = (Group)source[0];
            // The generated line keeps X = 3 and is not moved; the other line moves from X = 0 to
            // X = 1.
            Assert.Equal(3, ((Line)((Group)group.SubObjects[0]).SubObjects[0]).P1.X, 6);
            Assert.Equal(1, ((Line)group.SubObjects[1]).P1.X, 6);
        }

        [Fact]
        public void ReplaceObject_MovesThenRotatesDrawObjects()
        {
            var gen = NewGenerator();
            var list = new List<IDrawObject> { new Line(new UnitPoint(1, 0), new UnitPoint(2, 0), 0.05f, System.Drawing.Color.Blue) };

            // Image offset (0.5, 0.5) mm (image Y down) and 90 degrees around (0.5, -0.5) mm.
            Assert.Equal(0, gen.ReplaceObject(list, 0.5, 0.5, Math.PI / 2, new UnitPoint(0.5, -0.5)));

            var moved = (Line)list[0];
            Assert.Equal(0.5, moved.P1.X, 6);
            Assert.Equal(0.5, moved.P1.Y, 6);
            Assert.Equal(0.5, moved.P2.X, 6);
            Assert.Equal(1.5, moved.P2.Y, 6);
        }
    }
}
