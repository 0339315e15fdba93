/*
 * Checks the path editor's geometry on integer TPoint coordinates: fitting arc and line path items
 * to contour points, thinning and reordering point lists, bilinear mapping between a rectangle and
 * four corner points, and finding circle centres from three points. Each test builds its points
 * inline, most of them through Pts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary;
using WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary;
using Xunit;

namespace WeldingCommon.Tests
{
    public class PathEditorTests
    {
        /// <summary>
        /// Reads the arguments as consecutive x, y pairs.
        /// </summary>
        private static List<TPoint> Pts(params int[] xy)
        {
            var list = new List<TPoint>();
            for (int i = 0; i < xy.Length; i += 2) list.Add(new TPoint(xy[i], xy[i + 1]));
            return list;
        }

        [Fact]
        public void GenerateAutoPath_ArcPointsGiveOneArcWithTheirRadius()
        {
            // a quarter circle of radius 50000 around (100000, 100000), a point every 5 degrees
            var pts = new List<TPoint>();
            for (int deg = 0; deg <= 90; deg += 5)
            {
                double a = deg * Math.PI / 180;
                // Nineteen points, 0 to 90 degrees, rounded to integers, so they lie on the circle
                // only to within rounding.
                pts.Add(new TPoint(100000 + (int)Math.Round(50000 * Math.Cos(a)), 100000 + (int)Math.Round(50000 * Math.Sin(a))));
            }
            var editor = new PathEditor();
            // The same first three arguments are used in every call in this file; only the last
            // two differ between the arc and line cases.
            editor.GenerateAutoPath(pts, 100, 50, 200, 100000, 100000);

            var items = editor.GetAutoPathItem();
            var arc = Assert.Single(items);
            Assert.Equal(PathItem._PathType.Arc, arc.GetPathType());
            Assert.InRange(arc.GetRadius(), 49900u, 50100u);
            arc.GetStartEndIndex(out int start, out int end);
            Assert.Equal(0, start);
            // One arc covers the whole run, from index 0 to the last point, index 18.
            Assert.Equal(pts.Count - 1, end);
        }

        [Fact]
        public void GenerateAutoPath_ANearlyStraightRunGivesOneLine()
        {
            // a contour traced from pixels is never exactly straight: a few units of noise
            var pts = Pts(0, 0, 1000, 3, 2000, 0, 3000, 2, 4000, 0, 5000, 3, 6000, 0);
            var editor = new PathEditor();
            editor.GenerateAutoPath(pts, 100, 50, 200, 3000, 50000);

            var items = editor.GetAutoPathItem();
            var line = Assert.Single(items);
            Assert.Equal(PathItem._PathType.Line, line.GetPathType());
            line.GetStartEndIndex(out int start, out int end);
            Assert.Equal(0, start);
            Assert.Equal(6, end);

            // Three points, the shortest run, give one line too.
            editor.GenerateAutoPath(Pts(0, 0, 1000, 3, 2000, 0), 100, 50, 200, 3000, 50000);
            line = Assert.Single(editor.GetAutoPathItem());
            line.GetStartEndIndex(out start, out end);
            Assert.Equal((0, 2), (start, end));

            // A run that bends on its last point: the last step is a line of its own.
            editor.GenerateAutoPath(Pts(0, 0, 1000, 0, 2000, 0, 3000, 0, 4000, 0, 4000, 1000), 100, 50, 200, 3000, 50000);
            items = editor.GetAutoPathItem();
            Assert.Equal(2, items.Count);
            items[1].GetStartEndIndex(out start, out end);
            Assert.Equal((4, 5), (start, end));
        }

        [Fact]
        public void MergePoints_DropsClosePointsButKeepsTheEnd_RearrangeDropsReversals()
        {
            var editor = new PathEditor();
            // With distance 5: (3, 0) is 3 from (0, 0) and (12, 0) is 2 from (10, 0), so both go;
            // (20, 4) is only 4 from (20, 0) but stays as the end point.
            editor.MergePoints(Pts(0, 0, 3, 0, 10, 0, 12, 0, 20, 0, 20, 4), out var merged, 5);
            Assert.Equal(Pts(0, 0, 10, 0, 20, 0, 20, 4), merged);

            // (12, 1) steps back in X after (20, 0) and is dropped; the following point (30, 0) is
            // kept.
            editor.RearrangePoints(Pts(0, 0, 10, 0, 20, 0, 12, 1, 30, 0), out var arranged);
            Assert.Equal(Pts(0, 0, 10, 0, 20, 0, 30, 0), arranged);

            // A single point gives null, not an empty list.
            editor.RearrangePoints(Pts(0, 0), out var none);
            Assert.Null(none);
        }

        [Fact]
        public void BilinearConversion_MapsCornersToCornersAndTheCentreToTheirMean()
        {
            var rect = new System.Drawing.Rectangle(0, 0, 10, 10);
            // The rectangle's corners map to these points; rb is not aligned with the others, so
            // the map is not a plain scale.
            TPoint lt = new TPoint(0, 0), rt = new TPoint(100, 0), lb = new TPoint(0, 100), rb = new TPoint(110, 120);
            double x = 0, y = 0;

            var corner = new TPoint(10, 10);
            // (10, 10) is the rectangle's right-bottom corner, so it maps exactly onto rb.
            CoordConverter.CoordConversionByBilinearInterpolation(ref rect, ref lb, ref rb, ref lt, ref rt, ref corner, ref x, ref y);
            Assert.Equal(110, x, 6);
            Assert.Equal(120, y, 6);

            double cx = 5, cy = 5;
            // The double overload maps the centre (5, 5) to the corners' mean: x = (0 + 100 + 0 +
            // 110) / 4 = 52.5, y = (0 + 0 + 100 + 120) / 4 = 55.
            CoordConverter.CoordConversionByBilinearInterpolation(rect, lb, rb, lt, rt, ref cx, ref cy, ref x, ref y);
            Assert.Equal(52.5, x, 6);
            Assert.Equal(55, y, 6);
        }

        [Fact]
        public void GetCenterOfCircle_FindsTheCentreAndRefusesCollinearPoints()
        {
            var geometry = new Geometry();
            var c = new TPoint();
            // All three points lie 1000 from the origin. The points in the false case all lie on y
            // = x, so no circle passes through them.
            Assert.True(geometry.GetCenterOfCircle(new TPoint(1000, 0), new TPoint(0, 1000), new TPoint(-1000, 0), ref c));
            Assert.Equal(new TPoint(0, 0), c);
            Assert.False(geometry.GetCenterOfCircle(new TPoint(0, 0), new TPoint(5, 5), new TPoint(9, 9), ref c));
        }
    }
}
