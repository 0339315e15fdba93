/*
 * Turns an ordered list of contour points into a sequence of PathItem lines and arcs, and keeps
 * the latest result in m_vAutoPathItem, which GetAutoPathItem hands out by reference. MergePoints
 * and RearrangePoints thin a point list first: the first drops points that sit too close to the
 * last kept one, and the second drops points that fold back sharply. GenerateAutoPath walks the
 * points three at a time. It emits lines where they are nearly straight and grows arcs while
 * further points stay within tolerance of one circle. GenerateAutoSubPath does the same from a
 * start index until a travelled distance is exceeded, and GeneratePathWDegree cuts the list into a
 * fixed number of arcs. Geometry supplies the circle centers and point-to-chord distances; offsets
 * are divided by 1000 before squaring, and stored radii are multiplied back by 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary;

namespace WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary
{
    /// <summary>
    /// Its only state is the result list, and each generation call that gets past its early return
    /// replaces that list instead of appending to it.
    /// </summary>
    public class PathEditor
    {
        /// <summary>
        /// Null until a generation method runs; GenerateAutoPath and GeneratePathWDegree leave the
        /// previous list in place when they return early.
        /// </summary>
        private List<PathItem> m_vAutoPathItem;
        public PathEditor()
        {
        }

        /// <summary>
        /// Returns a reference to the field itself, so a caller that assigns through it replaces
        /// the list PathEditor holds, and the next generation call replaces it again.
        /// </summary>
        public ref List<PathItem> GetAutoPathItem()
        {
            return ref m_vAutoPathItem;
        }

        /// <summary>
        /// Keeps the first point, then each point at least mergeDist from the last kept point, and
        /// finally the last input point if it was not already kept, so both ends survive. Example
        /// with mergeDist 2 on (0,0), (1,0), (5,0): (1,0) is 1 away and dropped, (5,0) is 5 away
        /// and kept, giving (0,0), (5,0). An empty input list throws on the first index.
        /// </summary>
        public void MergePoints(List<TPoint> vOrigPts, out List<TPoint> vDestPts, double mergeDist)
        {
            List<TPoint> rtVec = new List<TPoint>();

            rtVec.Add(vOrigPts[0]);
            // Squared so it compares directly with the squared distance below without a square
            // root per point; 2 becomes 4.
            mergeDist *= mergeDist;

            int iPrev = 0;
            for (int iCur = 1; iCur < vOrigPts.Count; ++iCur)
            {
                TPoint pt0 = new TPoint();
                TPoint pt1 = new TPoint();

                pt0.x = vOrigPts[iPrev].x;
                pt0.y = vOrigPts[iPrev].y;
                pt1.x = vOrigPts[iCur].x;
                pt1.y = vOrigPts[iCur].y;

                Int64 dist = (pt0.x - pt1.x) * (pt0.x - pt1.x) + (pt0.y - pt1.y) * (pt0.y - pt1.y);
                // Measured from the last kept point, not the previous input point, so a drift of
                // many short steps still yields a point once it has moved mergeDist in total.
                if (dist < mergeDist)
                    continue;

                rtVec.Add(pt1);
                iPrev = iCur;
            }
            // The last input point is added even when it lies closer than mergeDist to the last
            // kept point.
            if (iPrev < vOrigPts.Count - 1)
                rtVec.Add(vOrigPts[vOrigPts.Count - 1]);

            vDestPts = rtVec;
        }

        // 라인 상의 인덱스를 재배치하는 함수
        public void RearrangePoints(List<TPoint> master, out List<TPoint> vDestPts)
        {
            // Measures, at the last kept point, the angle between the vector back to the point
            // kept before it and the vector forward to the next candidate. A candidate is dropped
            // when that angle is 30 degrees or less, meaning the path folds back on itself; a
            // straight continuation gives 180 degrees and is kept. With fewer than two points
            // vDestPts stays null.
            vDestPts = null;

            if (master.Count < 2)
                return;

            List<TPoint> rtVec = new List<TPoint>();
            rtVec.Add(master.First());
            rtVec.Add(master[1]);

            int iPrev = 1;
            // Example: kept (0,0) then (10,0); candidate (1,1) gives vectors (-10,0) and (-9,1),
            // cosine about 0.994, above cos 30° ≈ 0.866, so it is dropped; candidate (20,0) gives
            // cosine -1 and is kept.
            for (int iCur = 2; iCur < master.Count; ++iCur)
            {
                TPoint prev = rtVec[iPrev - 1];
                TPoint cur = rtVec[iPrev];
                TPoint next = master[iCur];

                TPoint vec1 = new TPoint(prev.x - cur.x, prev.y - cur.y);
                TPoint vec2 = new TPoint(next.x - cur.x, next.y - cur.y);

                double dotProduct = vec1.x * vec2.x + vec1.y * vec2.y;

                double mag1 = Math.Sqrt((double)vec1.x * (double)vec1.x + (double)vec1.y * (double)vec1.y);
                double mag2 = Math.Sqrt((double)vec2.x * (double)vec2.x + (double)vec2.y * (double)vec2.y);

                // If the candidate coincides with the current point, mag2 is 0 and cos is NaN,
                // which fails the comparison below, so the candidate is kept.
                double cos = dotProduct / mag1 / mag2;

                double thres = Math.Cos(30.0 * Math.PI / 180.0);
                if (cos >= thres)
                    continue;

                rtVec.Add(next);
                iPrev++;
            }

            vDestPts = rtVec;
        }

        /// <summary>
        /// Splits the index range 0..end_index into ObjectN equal parts and fits one arc to each,
        /// with the last part running on to the final point of master rather than stopping at
        /// end_index. For each part it tries each inner point as the middle of a circle through the
        /// part's two ends. It keeps the point whose circle gives the smallest summed gap between
        /// the inner points' distances to the center and the radius. Example: end_index 100 and
        /// ObjectN 4 give parts starting at 0, 25, 50 and 75, the last ending at master.Count - 1;
        /// ObjectN 1 gives one arc over the whole list.
        /// </summary>
        public void GeneratePathWDegree(List<TPoint> master, int ObjectN, int end_index)
        {
            if (ObjectN == 0) return;

            m_vAutoPathItem = new List<PathItem>();

            Geometry geometry = new Geometry();

            TPoint center = new TPoint();
            for (int i = 0; i < ObjectN - 1; i++)
            {
                // Float division then truncation; boundaries are shared, so each part's end index
                // is the next part's start index.
                int start_point_index = (int)((float)end_index * (float)i / ObjectN);
                int end_point_index = (int)((float)end_index * (float)(i + 1) / ObjectN);
                TPoint pointS = master[start_point_index];
                TPoint pointE = master[end_point_index];
                double mindistance = 10000000000;
                // Starts at the range's middle index, which is used when the range has no inner
                // point to try.
                int mid_point_index = (start_point_index + end_point_index) / 2;
                // Candidate middles and scored points both run from start+1 to end-2; the sum is
                // in scaled units, and the initial 1e10 just has to exceed any real sum.
                for (int cx = start_point_index + 1; cx < end_point_index - 1; cx++)
                {
                    geometry.GetCenterOfCircle(pointS, master[cx], pointE, ref center);
                    double arclength = Math.Sqrt((center.x - pointS.x) / 1000.0 * (center.x - pointS.x) / 1000.0 + (center.y - pointS.y) / 1000.0 * (center.y - pointS.y) / 1000.0);
                    double error_accumulate = 0;
                    for (int cy = start_point_index + 1; cy < end_point_index - 1; cy++)
                    {
                        error_accumulate += Math.Abs(Math.Sqrt((center.x - master[cy].x) / 1000.0 * (center.x - master[cy].x) / 1000.0 + (center.y - master[cy].y) / 1000.0 * (center.y - master[cy].y) / 1000.0) - arclength);
                    }
                    if (error_accumulate < mindistance)
                    {
                        mindistance = error_accumulate;
                        mid_point_index = cx;
                    }
                }
                // Recomputed for the chosen middle because center still holds the last candidate's
                // circle after the search.
                geometry.GetCenterOfCircle(pointS, master[mid_point_index], pointE, ref center);
                double arcLength = Math.Sqrt((center.x - pointS.x) / 1000.0 * (center.x - pointS.x) / 1000.0 + (center.y - pointS.y) / 1000.0 * (center.y - pointS.y) / 1000.0);
                // The scaled radius is multiplied back by 1000 and passed to Convert.ToUInt32,
                // which rounds and throws OverflowException for values outside the UInt32 range or
                // NaN.
                PathItem pathItemArc = new PathItem(PathItem._PathType.Arc, start_point_index, end_point_index, Convert.ToUInt32(arcLength * 1000));
                pathItemArc.SetStart(pointS.x, pointS.y);
                pathItemArc.SetEnd(pointE.x, pointE.y);
                pathItemArc.SetCenter(center.x, center.y);
                m_vAutoPathItem.Add(pathItemArc);
            }
            // The last part is handled outside the loop so it can end at master.Count - 1,
            // absorbing any points after end_index.
            int start_point_index3 = (int)((float)end_index * (float)(ObjectN - 1) / ObjectN);
            TPoint pointS2 = master[start_point_index3];
            TPoint pointE2 = master[master.Count - 1];
            double mindistance2 = 10000000000;
            int mid_point_index_last = (start_point_index3 + master.Count - 1) / 2;
            for (int cx = start_point_index3 + 1; cx < master.Count - 1; cx++)
            {
                geometry.GetCenterOfCircle(pointS2, master[cx], pointE2, ref center);
                double arclength = Math.Sqrt((center.x - pointS2.x) / 1000.0 * (center.x - pointS2.x) / 1000.0 + (center.y - pointS2.y) / 1000.0 * (center.y - pointS2.y) / 1000.0);
                double error_accumulate = 0;
                for (int cy = start_point_index3 + 1; cy < master.Count - 1; cy++)
                {
                    error_accumulate += Math.Abs(Math.Sqrt((center.x - master[cy].x) / 1000.0 * (center.x - master[cy].x) / 1000.0 + (center.y - master[cy].y) / 1000.0 * (center.y - master[cy].y) / 1000.0) - arclength);
                }
                if (error_accumulate < mindistance2)
                {
                    mindistance2 = error_accumulate;
                    mid_point_index_last = cx;
                }
            }
            geometry.GetCenterOfCircle(pointS2, master[mid_point_index_last], pointE2, ref center);
            double arcLength2 = Math.Sqrt((center.x - pointS2.x) / 1000.0 * (center.x - pointS2.x) / 1000.0 + (center.y - pointS2.y) / 1000.0 * (center.y - pointS2.y) / 1000.0);
            PathItem pathItemArc2 = new PathItem(PathItem._PathType.Arc, start_point_index3, master.Count - 1, Convert.ToUInt32(arcLength2 * 1000));
            pathItemArc2.SetStart(pointS2.x, pointS2.y);
            pathItemArc2.SetEnd(pointE2.x, pointE2.y);
            pathItemArc2.SetCenter(center.x, center.y);
            m_vAutoPathItem.Add(pathItemArc2);
        }

        /// <summary>
        /// Indices are 1-based and inclusive; they become 0-based start and end, swapped when given
        /// in descending order, so the walk always moves toward higher indices. Endpoints fewer
        /// than two apart return without touching m_vAutoPathItem. iMaxArcRadius is compared with
        /// radii divided by 1000, while the arc tolerance is compared with distances in plain
        /// coordinate units. The point DetectedContourCenterX/Y must lie inside or on an arc's
        /// circle for the arc to be accepted.
        /// </summary>
        public void GenerateAutoPath(List<TPoint> master,
            int iStartPointIndex, int iEndPointIndex,
            UInt32 iMaxArcRadius, UInt32 iSingleLineTolerance, UInt32 iSingleArcTolerance,
            UInt32 DetectedContourCenterX, UInt32 DetectedContourCenterY)
        {
            if (Math.Abs(iStartPointIndex - iEndPointIndex) < 2)
                return;

            m_vAutoPathItem = new List<PathItem>();

            int start = iStartPointIndex - 1;
            int end = iEndPointIndex - 1;
            int add = 1;
            if (iEndPointIndex < iStartPointIndex)
            {
                start = iEndPointIndex - 1;
                end = iStartPointIndex - 1;
                add = -1;
            }

            Geometry geometry = new Geometry();

            int i = start;
            // Each pass starts a segment at i from points i, i+1 and i+2 and leaves i on that
            // segment's last point, so consecutive items share endpoints; the walk ends once fewer
            // than three points remain from i.
            while (i <= end - 2)
            {
                TPoint p0 = new TPoint(master[i]);
                TPoint p1 = new TPoint(master[i + 1]);
                TPoint p2 = new TPoint(master[i + 2]);

                TPoint center = new TPoint();
                // Treated as a line when no circle center is found for the three points, or when
                // the middle point lies closer than iSingleLineTolerance to the chord from p0 to
                // p2.
                if (geometry.GetCenterOfCircle(p0, p1, p2, ref center) == false ||
                    geometry.SegmentDistance(new Vector2(p0.x, p0.y), new Vector2(p2.x, p2.y), new Vector2(p1.x, p1.y)) < iSingleLineTolerance)
                {
                    // Only three points remain: emits one line to i+2 and ends the walk.
                    if (end < i + 3)
                    {
                        PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 2);
                        pathItem.SetStart(master[i].x, master[i].y);
                        pathItem.SetEnd(master[i + 2].x, master[i + 2].y);
                        m_vAutoPathItem.Add(pathItem);
                        break;
                    }

                    int cx = i + 3;
                    // Extends the line to each further point while p1 stays within line tolerance
                    // of the chord from p0 to it; stops at the first that bends away.
                    for (; cx <= end; cx++)
                    {
                        p2 = master[cx];
                        double lineDist = geometry.SegmentDistance(new Vector2(p0.x, p0.y), new Vector2(p2.x, p2.y), new Vector2(p1.x, p1.y));
                        if (geometry.GetCenterOfCircle(p0, p1, p2, ref center) == false || lineDist < iSingleLineTolerance)
                            continue;
                        else break;
                    }
                    // cx is the first point that bent away, or end + 1 if none did, so the line
                    // ends one point before it.
                    PathItem lastPathItem = new PathItem(PathItem._PathType.Line, start: i, end: cx - 1);
                    lastPathItem.SetStart(master[i].x, master[i].y);
                    lastPathItem.SetEnd(master[cx - 1].x, master[cx - 1].y);
                    m_vAutoPathItem.Add(lastPathItem);

                    i = cx - 1;
                    continue;
                }

                // Radius of the circle through p0, p1 and p2, with offsets divided by 1000 before
                // squaring; later tolerance checks multiply it back by 1000.
                double arcLength = Math.Sqrt((center.x - p0.x) / 1000.0 * (center.x - p0.x) / 1000.0 +
                                 (center.y - p0.y) / 1000.0 * (center.y - p0.y) / 1000.0);
                double distCenter = Math.Sqrt((center.x - DetectedContourCenterX) / 1000.0 * (center.x - DetectedContourCenterX) / 1000.0 +
                                              (center.y - DetectedContourCenterY) / 1000.0 * (center.y - DetectedContourCenterY) / 1000.0);

                // Falls back to two single-step lines when the circle is too large, or when the
                // detected contour center lies outside it, farther from the circle's center than
                // the radius.
                if (arcLength >= iMaxArcRadius || distCenter > arcLength)
                {
                    PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 1);
                    pathItem.SetStart(master[i].x, master[i].y);
                    pathItem.SetEnd(master[i + 1].x, master[i + 1].y);
                    m_vAutoPathItem.Add(pathItem);

                    PathItem pathItem2 = new PathItem(PathItem._PathType.Line, start: i + 1, end: i + 2);
                    pathItem2.SetStart(master[i + 1].x, master[i + 1].y);
                    pathItem2.SetEnd(master[i + 2].x, master[i + 2].y);
                    m_vAutoPathItem.Add(pathItem2);

                    i += 2;
                    continue;
                }

                // A chord's midpoint lies inside the circle, short of the radius by how far the
                // arc bulges between the two points, so its distance from the center measures that
                // bulge.
                TPoint mid1st = new TPoint(p0.x / 2 + p1.x / 2, p0.y / 2 + p1.y / 2);
                TPoint mid2nd = new TPoint(p1.x / 2 + p2.x / 2, p1.y / 2 + p2.y / 2);

                double arcMid1stError = Math.Sqrt((mid1st.x - center.x) / 1000.0 * (mid1st.x - center.x) / 1000.0 + (mid1st.y - center.y) / 1000.0 * (mid1st.y - center.y) / 1000.0) * 1000;
                double arcMid2ndError = Math.Sqrt((mid2nd.x - center.x) / 1000.0 * (mid2nd.x - center.x) / 1000.0 + (mid2nd.y - center.y) / 1000.0 * (mid2nd.y - center.y) / 1000.0) * 1000;

                // If either bulge exceeds iSingleArcTolerance, the three points become two lines
                // instead of starting an arc. Example: a radius of 1000 units and a chord midpoint
                // 996 units from the center give a gap of 4, which passes a tolerance of 5.
                if (Math.Abs(arcMid1stError - arcLength * 1000.0) > iSingleArcTolerance ||
                    Math.Abs(arcMid2ndError - arcLength * 1000.0) > iSingleArcTolerance)
                {
                    PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 1);
                    pathItem.SetStart(p0.x, p0.y);
                    pathItem.SetEnd(p1.x, p1.y);
                    m_vAutoPathItem.Add(pathItem);

                    PathItem pathItem2 = new PathItem(PathItem._PathType.Line, start: i + 1, end: i + 2);
                    pathItem2.SetStart(p1.x, p1.y);
                    pathItem2.SetEnd(p2.x, p2.y);
                    m_vAutoPathItem.Add(pathItem2);

                    i += 2;
                    continue;
                }

                // Grows the arc one point at a time from i+3. It stops at the first point that is
                // off the circle by more than iSingleArcTolerance, whose circle through p0 and p1
                // puts the contour center outside the original radius, or whose chord from the
                // previous point bulges too far. j then points one past the last accepted point,
                // or is end + 1.
                int j = i + 3;
                for (; j <= end; j++)
                {
                    p2 = master[j];

                    double innerArcLength = Math.Sqrt((center.x - p2.x) / 1000.0 * (center.x - p2.x) / 1000.0 +
                            (center.y - p2.y) / 1000.0 * (center.y - p2.y) / 1000.0);
                    double arcError = Math.Abs(arcLength - innerArcLength) * 1000;
                    if (arcError > iSingleArcTolerance)
                    {
                        break;
                    }

                    TPoint loopCenter = new TPoint();
                    // Used only for the contour-center test; center keeps the circle of p0, p1 and
                    // the first p2 throughout the growth.
                    geometry.GetCenterOfCircle(p0, p1, master[j], ref loopCenter);
                    distCenter = Math.Sqrt((loopCenter.x - DetectedContourCenterX) / 1000.0 * (loopCenter.x - DetectedContourCenterX) / 1000.0 +
                                           (loopCenter.y - DetectedContourCenterY) / 1000.0 * (loopCenter.y - DetectedContourCenterY) / 1000.0);
                    if (arcLength >= iMaxArcRadius || distCenter > arcLength)
                    {
                        break;
                    }

                    TPoint midPoint = new TPoint(p2.x / 2 + master[j - 1].x / 2, p2.y / 2 + master[j - 1].y / 2);
                    double localMidMinusCenterDist = Math.Sqrt((midPoint.x - center.x) / 1000.0 * (midPoint.x - center.x) / 1000.0 +
                            (midPoint.y - center.y) / 1000.0 * (midPoint.y - center.y) / 1000.0) * 1000;
                    if (Math.Abs(localMidMinusCenterDist - arcLength * 1000.0) > iSingleArcTolerance ||
                        Math.Abs(localMidMinusCenterDist - arcLength * 1000.0) > iSingleArcTolerance)
                    {
                        break;
                    }
                }

                // p2 now holds the last point the growth loop looked at: the point that stopped
                // it, master[end], or master[i+2] when no point was tried. If p0, p1 and that
                // point are close to a line, the run is emitted as a line extended as above
                // instead of as an arc.
                if (geometry.GetCenterOfCircle(p0, p1, p2, ref center) == false || geometry.SegmentDistance(new Vector2(p0.x, p0.y), new Vector2(p2.x, p2.y), new Vector2(p1.x, p1.y)) < iSingleLineTolerance)
                {
                    if (end < i + 3)
                    {
                        PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 2);
                        pathItem.SetStart(master[i].x, master[i].y);
                        pathItem.SetEnd(master[i + 2].x, master[i + 2].y);
                        m_vAutoPathItem.Add(pathItem);
                    }

                    int cx = i + 3;
                    for (; cx <= end; cx++)
                    {
                        p2 = master[cx];
                        double lineDist = geometry.SegmentDistance(new Vector2(p0.x, p0.y), new Vector2(p2.x, p2.y), new Vector2(p1.x, p1.y));
                        if (geometry.GetCenterOfCircle(p0, p1, p2, ref center) == false || lineDist < iSingleLineTolerance)
                            continue;
                        else break;
                    }
                    PathItem lastPathItem = new PathItem(PathItem._PathType.Line, start: i, end: cx - 1);
                    lastPathItem.SetStart(master[i].x, master[i].y);
                    lastPathItem.SetEnd(master[cx - 1].x, master[cx - 1].y);
                    m_vAutoPathItem.Add(lastPathItem);

                    i = cx - 1;
                    continue;
                }

                // Refits the circle through the arc's last accepted point, master[j - 1], so the
                // stored center and radius match the item's actual ends rather than the first
                // three points.
                geometry.GetCenterOfCircle(p0, p1, master[j - 1], ref center);
                arcLength = Math.Sqrt((center.x - p0.x) / 1000.0 * (center.x - p0.x) / 1000.0 +
                                     (center.y - p0.y) / 1000.0 * (center.y - p0.y) / 1000.0);

                PathItem pathItemArc = new PathItem(PathItem._PathType.Arc, start: i, end: j - 1, radi: Convert.ToUInt32(arcLength * 1000));
                pathItemArc.SetStart(p0.x, p0.y);
                pathItemArc.SetEnd(master[j - 1].x, master[j - 1].y);
                pathItemArc.SetCenter(center.x, center.y);
                m_vAutoPathItem.Add(pathItemArc);

                // Continues from the arc's last point.
                i = j - 1;
            }

            // A segment that ended on the point before the last leaves one step, which becomes a
            // line.
            if (i == end - 1)
            {
                PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: end);
                pathItem.SetStart(master[i].x, master[i].y);
                pathItem.SetEnd(master[end].x, master[end].y);
                m_vAutoPathItem.Add(pathItem);
            }

            return;
        }

        /// <summary>
        /// Runs the 1-based overload over the whole list, from point 1 to master.Count.
        /// </summary>
        public void GenerateAutoPath(List<TPoint> master,
            UInt32 iMaxArcRadius, UInt32 iSingleLineTolerance, UInt32 iSingleArcTolerance,
            UInt32 DetectedContourCenterX, UInt32 DetectedContourCenterY)
        {
            GenerateAutoPath(master, 1, master.Count, iMaxArcRadius, iSingleLineTolerance, iSingleArcTolerance, DetectedContourCenterX, DetectedContourCenterY);

            return;
        }

        /// <summary>
        /// Fits lines and arcs as GenerateAutoPath does, from 1-based startindex toward the end of
        /// the list, but without the contour-center test and with double tolerances. After each
        /// emitted step it adds the covered length to movement and sets endindex to the 0-based
        /// index of the last point covered. It stops as soon as movement exceeds length, so the
        /// result can overshoot length by less than the last step. endindex stays 0 when startindex
        /// is within one of master.Count.
        /// </summary>
        public void GenerateAutoSubPath(List<TPoint> master,
            UInt32 iMaxArcRadius, double iSingleLineTolerance, double iSingleArcTolerance, Int32 startindex, double length, out Int32 endindex)
        {
            m_vAutoPathItem = new List<PathItem>();
            endindex = 0;

            double movement = 0;
            // Plain Euclidean distance in unscaled coordinates, so movement and length share units
            // with the points themselves.
            Func<TPoint, TPoint, double> computeDist = (p1, p2) => Math.Sqrt(Math.Pow(p2.x - p1.x, 2) + Math.Pow(p2.y - p1.y, 2));

            // The item list has already been reset here, so this early return leaves it empty.
            if (Math.Abs(startindex - master.Count) < 2)
                return;

            int start = startindex - 1;
            int end = master.Count - 1;

            Geometry geometry = new Geometry();

            int i = start;
            while (i <= end - 2)
            {
                TPoint p0 = new TPoint(master[i]);
                TPoint p1 = new TPoint(master[i + 1]);
                TPoint p2 = new TPoint(master[i + 2]);

                TPoint center = new TPoint();
                if (geometry.GetCenterOfCircle(p0, p1, p2, ref center) == false ||
                    geometry.SegmentDistance(new Vector2(p0.x, p0.y), new Vector2(p2.x, p2.y), new Vector2(p1.x, p1.y)) < iSingleLineTolerance)
                {
                    if (end < i + 3)
                    {
                        PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 2);
                        pathItem.SetStart(master[i].x, master[i].y);
                        pathItem.SetEnd(master[i + 2].x, master[i + 2].y);
                        m_vAutoPathItem.Add(pathItem);
                        endindex = i + 2;
                        return;
                    }

                    double distLastTriangle = 0;
                    int cx = i + 3;
                    for (; cx <= end; cx++)
                    {

                        p2 = master[cx];
                        distLastTriangle = geometry.SegmentDistance(new Vector2(p0.x, p0.y), new Vector2(p2.x, p2.y), new Vector2(p1.x, p1.y));
                        if (geometry.GetCenterOfCircle(p0, p1, p2, ref center) == false || distLastTriangle < iSingleLineTolerance)
                            continue;
                        else break;
                    }
                    PathItem lastPathItem = new PathItem(PathItem._PathType.Line, start: i, end: cx - 1);
                    lastPathItem.SetStart(master[i].x, master[i].y);
                    lastPathItem.SetEnd(master[cx - 1].x, master[cx - 1].y);
                    m_vAutoPathItem.Add(lastPathItem);

                    movement += computeDist(master[i], master[cx - 1]);
                    i = cx - 1;

                    endindex = i;
                    // endindex is updated before the check, so on return it names the last point
                    // of the step that crossed length.
                    if (movement > length)
                        return;
                    continue;
                }

                double arcLength = Math.Sqrt((center.x - p0.x) / 1000.0 * (center.x - p0.x) / 1000.0 +
                                 (center.y - p0.y) / 1000.0 * (center.y - p0.y) / 1000.0);
                
                    // Only the radius limit applies here; a circle that is too large is split into
                    // two single-step lines.
                    if (arcLength >= iMaxArcRadius)
                    {
                    PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 1);
                    pathItem.SetStart(master[i].x, master[i].y);
                    pathItem.SetEnd(master[i + 1].x, master[i + 1].y);
                    m_vAutoPathItem.Add(pathItem);
                    movement += computeDist(master[i], master[i + 1]);

                    PathItem pathItem2 = new PathItem(PathItem._PathType.Line, start: i + 1, end: i + 2);
                    pathItem2.SetStart(master[i + 1].x, master[i + 1].y);
                    pathItem2.SetEnd(master[i + 2].x, master[i + 2].y);
                    m_vAutoPathItem.Add(pathItem2);
                    movement += computeDist(master[i + 1], master[i + 2]);

                    i += 2;

                    endindex = i;
                    if (movement > length)
                        return;
                    continue;
                    }

                TPoint mid1st = new TPoint(p0.x / 2 + p1.x / 2, p0.y / 2 + p1.y / 2);
                TPoint mid2nd = new TPoint(p1.x / 2 + p2.x / 2, p1.y / 2 + p2.y / 2);

                double arcMid1stError = Math.Sqrt((mid1st.x - center.x) / 1000.0 * (mid1st.x - center.x) / 1000.0 + (mid1st.y - center.y) / 1000.0 * (mid1st.y - center.y) / 1000.0) * 1000;
                double arcMid2ndError = Math.Sqrt((mid2nd.x - center.x) / 1000.0 * (mid2nd.x - center.x) / 1000.0 + (mid2nd.y - center.y) / 1000.0 * (mid2nd.y - center.y) / 1000.0) * 1000;

                if (Math.Abs(arcMid1stError - arcLength * 1000.0) > iSingleArcTolerance ||
                    Math.Abs(arcMid2ndError - arcLength * 1000.0) > iSingleArcTolerance)
                {
                    PathItem pathItem = new PathItem(PathItem._PathType.Line, start: i, end: i + 1);
                    pathItem.SetStart(p0.x, p0.y);
                    pathItem.SetEnd(p1.x, p1.y);
                    m_vAutoPathItem.Add(pathItem);
                    movement += computeDist(p0, p1);

                    PathItem pathItem2 = new PathItem(PathItem._PathType.Line, start: i + 1, end: i + 2);
                    pathItem2.SetStart(p1.x, p1.y);
                    pathItem2.SetEnd(p2.x, p2.y);
                    m_vAutoPathItem.Add(pathItem2);
                    movement += computeDist(p1, p2);

                    i += 2;

                    endindex = i;
                    if (movement > length)
                        return;
                    continue;
                }

                // Growth stops at the first point off the circle or at a chord that bulges too
                // far, and the run from i to j - 1 is then emitted as an arc whatever stopped it.
                int j = i + 3;
                for (; j <= end; j++)
                {
                    p2 = master[j];

                    double innerArcLength = Math.Sqrt((center.x - p2.x) / 1000.0 * (center.x - p2.x) / 1000.0 +
                            (center.y - p2.y) / 1000.0 * (center.y - p2.y) / 1000.0);
                    double arcError = Math.Abs(arcLength - innerArcLength) * 1000;
                    if (arcError > iSingleArcTolerance)
                    {
                        break;
                    }

                    TPoint midPoint = new TPoint(p2.x / 2 + master[j - 1].x / 2, p2.y / 2 + master[j - 1].y / 2);
                    double localMidMinusCenterDist = Math.Sqrt((midPoint.x - center.x) / 1000.0 * (midPoint.x - center.x) / 1000.0 +
                            (midPoint.y - center.y) / 1000.0 * (midPoint.y - center.y) / 1000.0) * 1000;
                    if (Math.Abs(localMidMinusCenterDist - arcLength * 1000.0) > iSingleArcTolerance ||
                        Math.Abs(localMidMinusCenterDist - arcLength * 1000.0) > iSingleArcTolerance)
                    {
                        break;
                    }
                }

                geometry.GetCenterOfCircle(p0, p1, master[j - 1], ref center);
                arcLength = Math.Sqrt((center.x - p0.x) / 1000.0 * (center.x - p0.x) / 1000.0 +
                                     (center.y - p0.y) / 1000.0 * (center.y - p0.y) / 1000.0);

                PathItem pathItemArc = new PathItem(PathItem._PathType.Arc, start: i, end: j - 1, radi: Convert.ToUInt32(arcLength * 1000));
                pathItemArc.SetStart(p0.x, p0.y);
                pathItemArc.SetEnd(master[j - 1].x, master[j - 1].y);
                pathItemArc.SetCenter(center.x, center.y);
                m_vAutoPathItem.Add(pathItemArc);
                // The arc length is summed in two pieces split at the middle index (i + j - 1) /
                // 2, because each GetArcLength call measures at most half a turn; splitting lets
                // arcs of up to a full turn be counted. Example: i 10 and j 15 split at point 12.
                movement += GetArcLength(center, p0, master[(i + j - 1) / 2]) + GetArcLength(center, master[(i + j - 1) / 2], master[j - 1]);

                i = j - 1;

                endindex = i;
                if (movement > length)
                    return;
            }

            return;
        }

        /// <summary>
        /// Returns the radius times the unsigned angle at center between P1 and P2, with the radius
        /// taken from P1. The angle comes from the arccosine and so lies between 0 and π, which
        /// means the shorter way round is always measured. Example: center (0,0), P1 (10,0) and P2
        /// (0,10) give cosine 0, angle π/2 and a length of about 15.71.
        /// </summary>
        static double GetArcLength(TPoint center, TPoint P1, TPoint P2)
        {
            double x0 = center.x;
            double y0 = center.y;

            double x1 = P1.x;
            double y1 = P1.y;
            double x2 = P2.x;
            double y2 = P2.y;

            // 반지름 계산
            double radius = Math.Sqrt(Math.Pow(x1 - x0, 2) + Math.Pow(y1 - y0, 2));

            // 벡터 간의 각도 계산
            double v1x = x1 - x0, v1y = y1 - y0;
            double v2x = x2 - x0, v2y = y2 - y0;

            double dotProduct = (v1x * v2x + v1y * v2y);
            double magV1 = Math.Sqrt(v1x * v1x + v1y * v1y);
            double magV2 = Math.Sqrt(v2x * v2x + v2y * v2y);

            double cosTheta = dotProduct / (magV1 * magV2);
            cosTheta = Math.Max(-1, Math.Min(1, cosTheta)); // 수치 오차 방지

            double theta = Math.Acos(cosTheta);

            // 호의 길이 계산
            return radius * theta;
        }
    }
}
