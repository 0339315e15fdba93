/*
 * Provides 2D geometry helpers: integer and double point types, a vector type with tolerance-based
 * comparison, a bilinear mapping from a rectangle onto the quadrilateral given by four corner
 * points, and routines for intersections, distances and circle centres. The Geometry routines are
 * built on Vector2 arithmetic. segmentIntersection calls lineIntersection and, for parallel lines,
 * falls back to parallelSegments, which relies on ccw and on Vector2's lexicographic ordering. No
 * state is shared between calls. Results come back through ref parameters, and several methods
 * write into the fields of the objects passed in, so those must be non-null instances.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary
{
    /// <summary>
    /// Integer point. Equals, == and GetHashCode compare x and y. The &lt; and &gt; operators order
    /// points by squared distance from the origin, so (3,4) and (5,0) are neither less nor greater
    /// than each other, yet they are not equal.
    /// </summary>
    public class TPoint : IEquatable<TPoint>
    {
        public int x, y;
        public TPoint()
        {
            x = y = 0;
        }
        public TPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public TPoint(TPoint pt)
        {
            this.x = pt.x;
            this.y = pt.y;
        }

        public static bool operator <(TPoint p1, TPoint p2) { return (p1.x * p1.x + p1.y * p1.y) < (p2.x * p2.x + p2.y * p2.y); }
        public static bool operator >(TPoint p1, TPoint p2) { return (p1.x * p1.x + p1.y * p1.y) > (p2.x * p2.x + p2.y * p2.y); }

        public static TPoint operator +(TPoint p1, TPoint p2) { return new TPoint(p1.x + p2.x, p1.y + p2.y); }
        public static TPoint operator -(TPoint p1, TPoint p2) { return new TPoint(p1.x - p2.x, p1.y - p2.y); }
        public static bool operator !=(TPoint p1, TPoint p2) { return p1.x != p2.x || p1.y != p2.y; }
        public static bool operator ==(TPoint p1, TPoint p2) { return p1.x == p2.x && p1.y == p2.y; }
        public override bool Equals(object obj)
        {
            return Equals(obj as TPoint);
        }

        public bool Equals(TPoint other)
        {
            return !(other is null) &&
                   x == other.x &&
                   y == other.y;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }
    }
    /// <summary>
    /// Double counterpart of TPoint. Here == compares coordinates exactly, with no tolerance.
    /// Equals and GetHashCode are not overridden, so they still use reference identity, unlike ==.
    /// </summary>
    public class DPoint
    {
        public double x, y;
        public DPoint()
        {
            this.x = this.y = 0.0;
        }
        public DPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
        public DPoint(ref DPoint pt)
        {
            this.x = pt.x;
            this.y = pt.y;
        }
        public static bool operator <(DPoint p1, DPoint p2) { return (p1.x * p1.x + p1.y * p1.y) < (p2.x * p2.x + p2.y * p2.y); }
        public static bool operator >(DPoint p1, DPoint p2) { return (p1.x * p1.x + p1.y * p1.y) > (p2.x * p2.x + p2.y * p2.y); }

        public static DPoint operator +(DPoint p1, DPoint p2) { return new DPoint(p1.x + p2.x, p1.y + p2.y); }
        public static DPoint operator -(DPoint p1, DPoint p2) { return new DPoint(p1.x - p2.x, p1.y - p2.y); }
        public static bool operator !=(DPoint p1, DPoint p2) { return p1.x != p2.x || p1.y != p2.y; }
        public static bool operator ==(DPoint p1, DPoint p2) { return p1.x == p2.x && p1.y == p2.y; }

    }
    public class CoordConverter
    {
        /// <summary>
        /// Maps ptOrg from rect onto the quadrilateral given by the four corners, using
        /// inverse-area weights. For example, with rect (0,0,10,10), the point (5,5) gives every
        /// corner weight 0.25, so the result is the average of the four corners.
        /// </summary>
        public static bool CoordConversionByBilinearInterpolation(ref System.Drawing.Rectangle rect, ref TPoint LB,
        ref TPoint RB, ref TPoint LT, ref TPoint RT, ref TPoint ptOrg, ref double xNew, ref double yNew)
        {
            double xOrg = ptOrg.x;
            double yOrg = ptOrg.y;
            double left = rect.Left;
            double right = rect.Right;
            double bottom = rect.Bottom;
            double top = rect.Top;
            // The copies are renamed: LTP holds LB, LBP holds LT, RTP holds RB and RBP holds RT.
            // The weights below match these names, so (Left, Top) maps exactly to LT and (Left,
            // Bottom) maps exactly to LB.
            TPoint LTP = new TPoint(LB);
            TPoint LBP = new TPoint(LT);
            TPoint RTP = new TPoint(RB);
            TPoint RBP = new TPoint(RT);
            // In System.Drawing.Rectangle, Bottom is greater than Top, so inside the rectangle
            // both dBottom and dTop are zero or negative. Their signs cancel in the ratios below.
            double dLeft = xOrg - left;
            double dRight = right - xOrg;
            double dBottom = yOrg - bottom;
            double dTop = top - yOrg;
            double dLTPro = dLeft * dBottom;
            double dLBPro = dLeft * dTop;
            double dRTPro = dRight * dBottom;
            double dRBPro = dRight * dTop;
            // wTl equals (Right-Left)*(Top-Bottom). Each corner's weight is the area of the
            // sub-rectangle opposite it divided by wTl, so the weights sum to one, and points
            // outside rect are extrapolated. A zero width or height makes wTl zero and the result
            // NaN or infinite.
            double wTl = dLTPro + dLBPro + dRTPro + dRBPro;
            // Trace: with rect (0,0,10,10) and the point (0,0), only dRTPro is nonzero (-100), and
            // wTl is also -100. So LBP, which holds LT, gets weight 1 and the result is LT.
            double xTl = (LTP.x * dRBPro + LBP.x * dRTPro + RTP.x * dLBPro + RBP.x * dLTPro) / (wTl);
            double yTl = (LTP.y * dRBPro + LBP.y * dRTPro + RTP.y * dLBPro + RBP.y * dLTPro) / (wTl);
            xNew = xTl;
            yNew = yTl;
            // Returns true for every input; there is no failure path.
            return true;

        }

        /// <summary>
        /// Same mapping as the overload above, but the source point arrives as two doubles, and
        /// rect and the corners are passed by value. xOrg and yOrg are only read.
        /// </summary>
        public static bool CoordConversionByBilinearInterpolation(System.Drawing.Rectangle rect, TPoint LB,
TPoint RB, TPoint LT, TPoint RT, ref double xOrg, ref double yOrg, ref double xNew, ref double yNew)
        {
            double left = rect.Left;
            double right = rect.Right;
            double bottom = rect.Bottom;
            double top = rect.Top;
            TPoint LTP = new TPoint(LB);
            TPoint LBP = new TPoint(LT);
            TPoint RTP = new TPoint(RB);
            TPoint RBP = new TPoint(RT);
            double dLeft = xOrg - left;
            double dRight = right - xOrg;
            double dBottom = yOrg - bottom;
            double dTop = top - yOrg;
            double dLTPro = dLeft * dBottom;
            double dLBPro = dLeft * dTop;
            double dRTPro = dRight * dBottom;
            double dRBPro = dRight * dTop;
            double wTl = dLTPro + dLBPro + dRTPro + dRBPro;
            double xTl = (LTP.x * dRBPro + LBP.x * dRTPro + RTP.x * dLBPro + RBP.x * dLTPro) / (wTl);
            double yTl = (LTP.y * dRBPro + LBP.y * dRTPro + RTP.y * dLBPro + RBP.y * dLTPro) / (wTl);
            xNew = xTl;
            yNew = yTl;
            return true;
        }


        /// <summary>
        /// Finds the bounding box of Poly by sorting copies of its coordinates and taking the first
        /// and last values. An empty list makes First() throw InvalidOperationException.
        /// </summary>
        static void GetPolygonExtent(ref List<TPoint> Poly, ref int xMin, ref int yMin, ref int xMax, ref int yMax)
        {
            List<int> VecX = new List<int>();
            List<int> VecY = new List<int>();
            for (int i = 0; i < Poly.Count; i++)
            {
                VecX.Add(Poly[i].x);
                VecY.Add(Poly[i].y);
            }
            VecX.Sort();
            VecY.Sort();
            xMin = VecX.First();
            xMax = VecX.Last();
            yMin = VecY.First();
            yMax = VecY.Last();
        }
    }
    /// <summary>
    /// Mutable double vector. == and != allow Const.EPSILON per coordinate, but Equals and
    /// GetHashCode are exact, so two vectors can be == without being Equals. &lt; and &gt; are
    /// lexicographic: they compare x, and compare y only when the x values are within EPSILON.
    /// </summary>
    public class Vector2 : IEquatable<Vector2>
    {
        public double x, y;
        public Vector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
        public Vector2(ref Vector2 v)
        {
            this.x = v.x;
            this.y = v.y;
        }
        public Vector2()
        {
            this.x = 0.0;
            this.y = 0.0;
        }
        /// <summary>
        /// z-component of the 2D cross product. It is positive when v lies counter-clockwise of
        /// this vector, taking y as pointing up.
        /// </summary>
        public double cross(Vector2 v) { return this.x * v.y - this.y * v.x; }
        double scalar(ref Vector2 v) { return this.x * v.x + this.y * v.y; }
        public static Vector2 operator *(Vector2 v, double r) { return new Vector2(v.x * r, v.y * r); }
        public static Vector2 operator -(Vector2 v1, Vector2 v2) { return new Vector2(v1.x - v2.x, v1.y - v2.y); }
        public static Vector2 operator +(Vector2 v1, Vector2 v2) { return new Vector2(v1.x + v2.x, v1.y + v2.y); }
        public static bool operator ==(Vector2 v1, Vector2 v2) { return Math.Abs(v1.x - v2.x) < Const.EPSILON && Math.Abs(v1.y - v2.y) < Const.EPSILON; }
        /// <summary>
        /// A difference of exactly EPSILON makes both == and != return false.
        /// </summary>
        public static bool operator !=(Vector2 v1, Vector2 v2) { return Math.Abs(v1.x - v2.x) > Const.EPSILON || Math.Abs(v1.y - v2.y) > Const.EPSILON; }
        public static bool operator <(Vector2 v1, Vector2 v2) { return Math.Abs(v1.x - v2.x) < Const.EPSILON ? v1.y < v2.y : v1.x < v2.x; }
        public static bool operator >(Vector2 v1, Vector2 v2) { return Math.Abs(v1.x - v2.x) < Const.EPSILON ? v1.y > v2.y : v1.x > v2.x; }
        public double DistanceTo(ref Vector2 Pt)
        {
            return Math.Sqrt((Pt.x - this.x) * (Pt.x - this.x) + (Pt.y - this.y) * (Pt.y - this.y));
        }
        /// <summary>
        /// Rotates counter-clockwise by theta radians in place and returns this same instance. For
        /// example, (1,0) rotated by π/2 becomes approximately (0,1).
        /// </summary>
        public Vector2 Rotate(double theta)
        {
            double dx = this.x, dy = this.y;
            this.x = Math.Cos(theta) * dx - Math.Sin(theta) * dy;
            this.y = Math.Sin(theta) * dx + Math.Cos(theta) * dy;
            return this;
        }
        /// <summary>
        /// Result lies in (-π, π], as given by Math.Atan2.
        /// </summary>
        public double GetAngle()
        {
            // The zero vector returns 0.
            if (this.x == 0.0 && this.y == 0.0) return 0.0;
            else return Math.Atan2(this.y, this.x);
        }
        public double Length()
        {
            return Math.Sqrt(this.x * this.x + this.y * this.y);
        }
        public double DotProduct(ref Vector2 Pt)
        {
            return this.x * Pt.x + this.y * Pt.y;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Vector2);
        }

        public bool Equals(Vector2 other)
        {
            return !(other is null) &&
                   x == other.x &&
                   y == other.y;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }
    }
    /// <summary>
    /// Stateless helpers. Output parameters are only meaningful when the method returns true.
    /// </summary>
    class Geometry
    {
        public Geometry() { }
        /// <summary>
        /// Intersection of the infinite lines ab and cd. For example, a=(0,0), b=(2,0), c=(1,-1),
        /// d=(1,1) gives denom 4 and t=2/4, so x=(1,0).
        /// </summary>
        public bool lineIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref Vector2 x)
        {
            double denom = (b - a).cross(d - c);
            // Parallel or collinear lines return false and leave x unchanged.
            if (Math.Abs(denom) < Const.EPSILON) return false;
            x = a + (b - a) * ((c - a).cross(d - c) / denom);
            return true;
        }
        public double ccw(Vector2 a, Vector2 b) { return a.cross(b); }
        /// <summary>
        /// Cross product of a and b taken relative to p. Zero means the three points are collinear.
        /// </summary>
        public double ccw(Vector2 p, Vector2 a, Vector2 b) { return this.ccw(a - p, b - p); }
        /// <summary>
        /// For segments already known to be parallel: it succeeds only when they are collinear and
        /// overlap, and sets p to the start of the overlap. For example, (0,0)-(4,0) and
        /// (2,0)-(6,0) give p=(2,0).
        /// </summary>
        public bool parallelSegments(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref Vector2 p)
        {
            // Zero-length segments, judged with EPSILON, are rejected.
            if (a == b || c == d) return false;
            // The swaps reorder the local references so that a<b and c<d. The caller's objects are
            // not modified.
            if (b < a)
            {
                Vector2 t = b;
                b = a;
                a = t;
            }
            if (d < c)
            {
                Vector2 t = d;
                d = c;
                c = t;
            }

            // Collinearity is tested as an exact zero. The segments are disjoint when one ends
            // before the other begins in the lexicographic order.
            if (ccw(a, b, c) != 0.0 || b < c || d < a) return false;

            // The overlap begins at the later of the two starts.
            if (a < c) p = c;
            else p = a;
            return true;
        }
        /// <summary>
        /// Despite the name, this only tests whether p lies between a and b in the lexicographic
        /// order. The ends count as inside, within EPSILON. Collinearity is not checked.
        /// </summary>
        public bool inBoundingRect(ref Vector2 p, Vector2 a, Vector2 b)
        {
            if (b < a)
            {
                Vector2 t = b;
                b = a;
                a = t;
            }
            return (p == a || p == b) ? true : a < p && p < b;
        }
        /// <summary>
        /// Finds the point where segments ab and cd meet. For parallel lines it defers to
        /// parallelSegments. p may be written even when the result is false.
        /// </summary>
        public bool segmentIntersection(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref Vector2 p)
        {
            if (!lineIntersection(a, b, c, d, ref p)) return parallelSegments(a, b, c, d, ref p);
            // Because p lies on both lines, it lies within segment ab only when neither squared
            // distance from p to an endpoint exceeds the squared length of ab. The same test is
            // then applied to cd.
            double l11 = (a.x - p.x) * (a.x - p.x) + (a.y - p.y) * (a.y - p.y);
            double l12 = (b.x - p.x) * (b.x - p.x) + (b.y - p.y) * (b.y - p.y);
            double l21, l22;
            double l1 = (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y);
            double l2;
            if (l11 > l1) return false;
            if (l12 > l1) return false;
            l21 = (c.x - p.x) * (c.x - p.x) + (c.y - p.y) * (c.y - p.y);
            l22 = (d.x - p.x) * (d.x - p.x) + (d.y - p.y) * (d.y - p.y);
            l2 = (c.x - d.x) * (c.x - d.x) + (c.y - d.y) * (c.y - d.y);
            if (l21 > l2) return false;
            if (l22 > l2) return false;
            return true;
        }
        /// <summary>
        /// Distance from P to segment AB. For example, A=(0,0), B=(4,0), P=(2,3) gives r=2, which
        /// lies inside [0,4], so the result is the perpendicular distance |3*4|/4=3.
        /// </summary>
        public double SegmentDistance(Vector2 A, Vector2 B, Vector2 P)
        {
            double r_numerator = 0.0;
            double r_denomenator = A.DistanceTo(ref B);
            // A zero-length segment collapses to point A.
            if (r_denomenator == 0.0) return A.DistanceTo(ref P);
            r_numerator = (P.x - A.x) * (B.x - A.x) + (P.y - A.y) * (B.y - A.y);
            // r is the projection of AP onto AB, measured in the same units as the length of AB.
            // Values outside [0, |AB|] clamp the answer to the nearer endpoint.
            double r = r_numerator / r_denomenator;
            if (r < 0.0) return A.DistanceTo(ref P);
            else if (r > r_denomenator) return B.DistanceTo(ref P);
            else
                return Math.Abs((P.y - A.y) * (B.x - A.x) - (P.x - A.x) * (B.y - A.y)) / r_denomenator;
        }
        /// <summary>
        /// Intersects the line through p1 and p2 with the circle (c, r). Lines with x values within
        /// EPSILON are handled directly as vertical; all other lines are passed on by slope.
        /// </summary>
        public bool GetIntersectionPointBWLineAndCircle(Vector2 p1, Vector2 p2, Vector2 c, double r, ref Vector2 Ans1, ref Vector2 Ans2)
        {
            if (Math.Abs(p1.x - p2.x) < Const.EPSILON)
            {
                if (Math.Abs(c.x - p1.x) > r) return false;
                else
                {
                    // A tangent line gives two equal points.
                    Ans1 = new Vector2(p1.x, c.y + Math.Sqrt(r * r - (p1.x - c.x) * (p1.x - c.x)));
                    Ans2 = new Vector2(p1.x, c.y - Math.Sqrt(r * r - (p1.x - c.x) * (p1.x - c.x)));
                    return true;
                }
            }
            else
            {
                double slope = (p1.y - p2.y) / (p1.x - p2.x);
                return GetIntersectionPointBWLineAndCircle(p1, slope, c, r, ref Ans1, ref Ans2);
            }

        }
        /// <summary>
        /// Intersects the line through p1 with the given slope and the circle (c, r).
        /// </summary>
        public bool GetIntersectionPointBWLineAndCircle(Vector2 p1, double slope, Vector2 c, double r, ref Vector2 Ans1, ref Vector2 Ans2)
        {
            if (Math.Abs(Math.PI / 2 - slope) < Const.EPSILON)
            {
                if (Math.Abs(c.x - p1.x) > r) return false;
                else
                {
                    Ans1 = new Vector2(p1.x, c.y + Math.Sqrt(r * r - (p1.x - c.x) * (p1.x - c.x)));
                    Ans2 = new Vector2(p1.x, c.y - Math.Sqrt(r * r - (p1.x - c.x) * (p1.x - c.x)));
                    return true;
                }
            }
            else
            {
                // Works in coordinates centred on c. The line becomes dy' = slope*dx + dy, and
                // substituting into dx²+dy'²=r² gives the quadratic a·dx²+b·dx+c1=0.
                double k1 = -slope * p1.x + p1.y;
                double dy = slope * c.x + k1 - c.y;
                double a = slope * slope + 1;
                double b = 2 * slope * dy;
                double c1 = dy * dy - r * r;
                // A negative discriminant means the line misses the circle. For example, p1=(0,0),
                // slope 0 and a circle of radius 5 at the origin give roots ±5, so the points are
                // (5,0) and (-5,0).
                if (b * b - 4 * a * c1 < 0) return false;
                double dx1 = (-b + Math.Sqrt(b * b - 4 * a * c1)) / 2 / a;
                double dx2 = (-b - Math.Sqrt(b * b - 4 * a * c1)) / 2 / a;
                double dy1 = slope * dx1 + dy;
                double dy2 = slope * dx2 + dy;

                // This branch writes into the existing Ans1 and Ans2 objects, so they must be
                // non-null. The vertical branches replace the references instead.
                Ans1.x = dx1 + c.x;
                Ans1.y = dy1 + c.y;
                Ans2.x = dx2 + c.x;
                Ans2.y = dy2 + c.y;
                return true;
            }
        }

        /// <summary>
        /// Circumcentre of three integer points. For example, (0,0), (2000,0) and (0,2000) give
        /// (1000,1000).
        /// </summary>
        public bool GetCenterOfCircle(TPoint P1, TPoint P2, TPoint P3, ref TPoint Center)
        {
            // A zero cross product means the points are collinear or two of them coincide, so no
            // circle exists.
            if ((P2.x - P1.x) * (P3.y - P2.y) == (P2.y - P1.y) * (P3.x - P2.x)) return false;
            // Coordinates are divided by 1000 before squaring, and the result is multiplied back
            // afterwards.
            double x0, y0,
            x1 = (double)P1.x / (1000),
            y1 = (double)(P1.y) / (1000), x2 = (double)P2.x / 1000,
            y2 = (double)P2.y / 1000, x3 = (double)P3.x / 1000,
            y3 = (double)P3.y / 1000;
            x0 = (y3 - y2) * (x2 * x2 - x1 * x1 + y2 * y2 - y1 * y1) + (y1 - y2) * (x3 * x3 - x2 * x2 + y3 * y3 - y2 * y2);
            y0 = (x2 - x3) * (x2 * x2 - x1 * x1 + y2 * y2 - y1 * y1) + (x2 - x1) * (x3 * x3 - x2 * x2 + y3 * y3 - y2 * y2);
            x0 = x0 / (2 * ((x2 - x1) * (y3 - y2) - (y2 - y1) * (x3 - x2)));
            y0 = y0 / (2 * ((x2 - x1) * (y3 - y2) - (y2 - y1) * (x3 - x2)));
            // Convert.ToInt32 rounds to the nearest integer, sending halves to the even neighbour.
            Center.x = Convert.ToInt32(x0 * 1000);
            Center.y = Convert.ToInt32(y0 * 1000);
            return true;
        }

        /// <summary>
        /// Finds both centres of radius-R circles through P1 and P2. For example, (0,0), (6,0) and
        /// R=5 give (3,4) and (3,-4).
        /// </summary>
        public bool GetCenterOfCircle(Vector2 P1, Vector2 P2, double R, ref Vector2 C1, ref Vector2 C2)
        {
            double A = P1.x - P2.x, B = P1.y - P2.y;
            double mx = (P1.x + P2.x) / 2, my = (P1.y + P2.y) / 2;
            double dis = Math.Sqrt(A * A + B * B);
            double half = dis / 2;
            // When R < d/2, or the points coincide, there is no centre and the method returns
            // false.
            if (dis == 0.0 || R * R < half * half) return false;
            double len = Math.Sqrt(R * R - half * half);
            // (B,-A)/dis is a unit vector perpendicular to P1P2. The centres lie at distance len
            // along it on either side of the midpoint. When R equals half the distance between the
            // points, C1 and C2 coincide.
            double addx = len * B / dis, addy = len * A / dis;
            C1.x = mx + addx;
            C1.y = my - addy;
            C2.x = mx - addx;
            C2.y = my + addy;
            return true;
        }
    }
}
