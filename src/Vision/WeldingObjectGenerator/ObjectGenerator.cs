using Aurora.Api;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using Matrox.MatroxImagingLibrary;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.IO;
using System.Windows;
using WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary;
using WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using WeldingCommon.Utils;
using System.Data;
using static Aurora.Api.Logger;

using System.Linq;
using System.Runtime.InteropServices;
using Point = OpenCvSharp.Point;
using Size = OpenCvSharp.Size;
using Rect = OpenCvSharp.Rect;
using Color = System.Drawing.Color;

namespace WeldingCommon.Vision.WeldingObjectGenerator
{
    public class ObjectGenerator
    {
        #region Member variables
        /// <summary>
        /// Interlock failures and edge-detection failures are written through this logger with the
        /// calling method's name as context.
        /// </summary>
        private readonly Logger Log = new Logger("WeldingObjectGenerator");

        // MergePolygonSample Parameters

        #region Data Bindings
        public double dMergeDist { get; set; } = 10;

        public uint nMaxArcRadius { get; set; } = 1000;

        // PathItemOptimizerParams
        public uint nLineTolerance { get; set; } = 10;

        public uint nArcTolerance { get; set; } = 10;

        // Path length parameters
        public float fLineDefualtWidth { get; set; } = 0.01f;

        /// <summary>
        /// Image width in pixels. The pixel/millimetre conversions use half of it as the pixel
        /// column of the drawing centre, and this is integer division on a long, so 1025 gives
        /// column 512.
        /// </summary>
        public long nImageWidth { get; set; } = 0;

        /// <summary>
        /// Image height in pixels. Half of it, by integer division, is the pixel row that maps to
        /// the drawing's centre Y before the Y axis is flipped.
        /// </summary>
        public long nImageHeight { get; set; } = 0;

        /// <summary>
        /// Millimetres per pixel. Pixel values are multiplied by it to get millimetres and
        /// millimetre values are divided by it to get pixels; with the default of 1, pixel and
        /// millimetre values are numerically equal.
        /// </summary>
        public double PixelResolution { get; set; } = 1; // [mm]

        /// <summary>
        /// Added after scaling when pixels go to drawing coordinates, and subtracted first when
        /// drawing coordinates go back to pixels.
        /// </summary>
        public double DrawingImageCenterOffsetX { get; set; } = 0; // [mm]

        public double DrawingImageCenterOffsetY { get; set; } = 0; // [mm]

        // RCC Interlock
        public double dInterlockArcLength { get; set; } = 10; // [mm]

        /// <summary>
        /// Allowed absolute gap between an object endpoint's distance from the detected centre and
        /// the base arc radius. The check is strict, so with radius 20 and range 1 a distance of
        /// 20.9 passes and 21.0 fails.
        /// </summary>
        public double dInterlockDistRange { get; set; } = 1; // [mm]

        /// <summary>
        /// Allowed absolute difference between the summed path length and the base arc length. The
        /// check uses open bounds, so the default of 0 can never be met.
        /// </summary>
        public double dInterlockLengthDiffRange { get; set; } // [mm]

        /// <summary>
        /// Output of CheckInterlockDrawingObjectPosition: it is reset to 0 there and then holds the
        /// summed Line distances and Arc lengths of the list last checked.
        /// </summary>
        public double dPathLengthSum { get; set; } // [mm]

        /// <summary>
        /// Allowed per-axis offset between the base arc centre and the detected centre, checked
        /// separately for X and Y with open bounds.
        /// </summary>
        public double dInterlockCenterXYDiffRange { get; set; } // [mm]

        /// <summary>
        /// FindEdge compares the spread (largest minus smallest) of the found edge radii against
        /// this value. The radii are ray distances in pixels, so the limit applies in pixels there.
        /// </summary>
        public double eInterlockMaxMinDiff { get; set; } = 20; // [mm]

        /// <summary>
        /// Limit on the radius spread inside each sliding window of found edge points in FindEdge.
        /// It catches local bumps that the whole-contour limit can miss.
        /// </summary>
        public double eInterlockMaxMinDiff_local { get; set; } = 10;
        #endregion

        #region Variables
        /// <summary>
        /// Raw contour points in pixel coordinates, filled by the SetPolygonFrom* methods.
        /// MergePolygonSample reverses, rotates and trims this list in place, so a second call
        /// works on the already changed order.
        /// </summary>
        private List<WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary.TPoint> polygon;

        /// <summary>
        /// Output of PathEditor.MergePoints at the end of MergePolygonSample. ReArrangePoints and
        /// CalculateAutoPathAngle read it, and it stays null until a base arc has been set and
        /// MergePolygonSample has run.
        /// </summary>
        private List<WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary.TPoint> merged_polygon;

        /// <summary>
        /// Output of PathEditor.RearrangePoints. GenerateAutoPath and the ramping-length split read
        /// it in pixel units.
        /// </summary>
        private List<WeldingCommon.Vision.WeldingObjectGenerator.GeometryLibrary.TPoint> rearranged_polygon;

        /// <summary>
        /// Created in both constructors and kept for the object's lifetime, so path generation
        /// reuses the same editor each time.
        /// </summary>
        private PathEditor patheditor;

        /// <summary>
        /// Path items from the last CalculateAutoPath* call. It is null before any such call, and
        /// ConvertPathItemToDrawingObjects iterates it directly.
        /// </summary>
        private List<PathItem> paths;

        // 검출된 테두리의 중심, 반경 정보 
        public UnitPoint DetectedContourCenter;

        /// <summary>
        /// Detected centre in pixels. Only a successful FindEdge sets it; CalculateAutoPath casts
        /// its coordinates to uint, which truncates 512.7 to 512.
        /// </summary>
        public UnitPoint DetectedContourCenterPixel;

        /// <summary>
        /// Detected radius in millimetres: the enclosing-circle radius in the FindMaxContour
        /// variants, and the radius argument passed in, scaled, in FindEdge.
        /// </summary>
        public float fDetectedContourRadius;

        /// <summary>
        /// Reference arc set by SetBaseArc. Its direction, start and end angles, radius, centre and
        /// length drive the polygon trimming, the arc conversion, the interlock checks and the RCC
        /// replacement offset.
        /// </summary>
        public Arc m_OriginArc;

        //==========================================================================
        // 고속 Shrink를 위한, Deg별 offset table data -> CSV 에서 Table을 읽어온다.
        double[] theta_list = new double[36000];

        /// <summary>
        /// Shrink offset in pixels for each row of the loaded table, paired by index with
        /// theta_list. Rows that setOffsetTable does not fill stay 0.
        /// </summary>
        double[] offset_list = new double[36000];

        /// <summary>
        /// Chooses the shrink used by FindEdge: true selects the four-quadrant pixel shrink, false
        /// selects the table-driven shrink from theta_list and offset_list.
        /// </summary>
        private bool is_manual = true;

        /// <summary>
        /// Index in merged_polygon where the path closes when the base arc sweeps more than 360
        /// degrees. A value of 0 makes CalculateAutoPathAngle use the last merged index instead.
        /// </summary>
        int end_point_index = 0;
        //==========================================================================

        private struct stRampingInfo
        {
            /// <summary>
            /// Number of whole intervals that fit in the ramp length, truncated; for example, a 5
            /// mm ramp with 0.8 mm intervals gives 6.
            /// </summary>
            public int m_Count;
            /// <summary>
            /// Ramp distance in millimetres, measured along the path from its start (start info) or
            /// back from its end (end info).
            /// </summary>
            public double length;
            /// <summary>
            /// Length in millimetres of each piece the ramp portion is cut into. SetBaseArc gives
            /// the start and end ramps the same interval.
            /// </summary>
            public double Intervallength;
            /// <summary>
            /// Power fraction at the outer end of the ramp. The ratio rises linearly from this
            /// value to 1 across the ramp length; a stored 40 % becomes 0.4.
            /// </summary>
            public double PowerRatioCh1;
            /// <summary>
            /// Set equal to PowerRatioCh1 in SetBaseArc; the ratio assignment in the split reads
            /// only PowerRatioCh1.
            /// </summary>
            public double PowerRatioCh2;
        }

        /// <summary>
        /// Set by SetBaseArc. When false, SplitDrawingObjectRampingInterval returns its input list
        /// unchanged and assigns no power ratios.
        /// </summary>
        private bool bArcHasRamping;
        private stRampingInfo m_RampingStartInfo;
        private stRampingInfo m_RampingEndInfo;
        #endregion
        #endregion


        #region Constructor
        /// <summary>
        /// Leaves the image size at 0 and the resolution at 1, so until they are set, conversions
        /// treat pixel coordinates as millimetre offsets around pixel (0,0); merged_polygon and
        /// paths start as null.
        /// </summary>
        public ObjectGenerator()
        {
            polygon = new List<GeometryLibrary.TPoint>();

            patheditor = new PathEditor();
        }

        /// <summary>
        /// Same setup as the default constructor, plus the geometry the pixel/millimetre
        /// conversions need, so conversions are usable right away.
        /// </summary>
        public ObjectGenerator(long nWidth, long nHeight, double dPixelResolution, double dDrawingImageCenterOffsetX = 0, double dDrawingImageCenterOffsetY = 0)
        {
            polygon = new List<GeometryLibrary.TPoint>();

            patheditor = new PathEditor();

            nImageWidth = nWidth;
            nImageHeight = nHeight;
            PixelResolution = dPixelResolution;
            DrawingImageCenterOffsetX = dDrawingImageCenterOffsetX;
            DrawingImageCenterOffsetY = dDrawingImageCenterOffsetY;
        }

        /// <summary>
        /// Case-sensitive exact comparison: only "Manual" keeps the quadrant shrink; any other
        /// string, including null, switches FindEdge to the CSV offset table.
        /// </summary>
        public void SetOffsetType(string offsetType)
        {
            if (offsetType == "Manual") is_manual = true;
            else is_manual = false;
        }

        /// <summary>
        /// When either DistRange or dArcLength is negative, only the distance range is reset to 1
        /// and the arc-length, total-length and centre ranges keep their previous values. Otherwise
        /// all four are taken as given.
        /// </summary>
        public void SetInterlockProperties(double DistRange, double dArcLength, double dPathLengthSumRange, double dCenterXYDiffRange)
        {
            if (DistRange < 0.0 || dArcLength < 0.0)
            {

                dInterlockDistRange = 1.0;
            }
            else
            {
                dInterlockDistRange = DistRange;
                dInterlockArcLength = dArcLength;
                dInterlockLengthDiffRange = dPathLengthSumRange;
                dInterlockCenterXYDiffRange = dCenterXYDiffRange;
            }
        }

        #endregion

        #region Set each Property & 
        /// <summary>
        /// Must match the image whose pixels are converted, because half of each size is the pixel
        /// treated as the drawing centre.
        /// </summary>
        public void SetImageSize(long nWidth, long nHeight)
        {
            nImageWidth = nWidth;
            nImageHeight = nHeight;
        }

        /// <summary>
        /// Omitted offsets reset the centre offset to 0 rather than keeping earlier values.
        /// </summary>
        public void SetdPixelResolution(double dPixelResolution, double dDrawingImageCenterOffsetX = 0, double dDrawingImageCenterOffsetY = 0)
        {
            PixelResolution = dPixelResolution;
            DrawingImageCenterOffsetX = dDrawingImageCenterOffsetX;
            DrawingImageCenterOffsetY = dDrawingImageCenterOffsetY;
        }

        public void SetDrawingImageCenterOffset(double dDrawingImageCenterOffsetX, double dDrawingImageCenterOffsetY)
        {
            DrawingImageCenterOffsetX = dDrawingImageCenterOffsetX;
            DrawingImageCenterOffsetY = dDrawingImageCenterOffsetY;
        }
        #endregion

        #region Polygon Setting
        /// <summary>
        /// 지정 된 파일경로나, 받은 Polygon(또는 Circle)에 따른 포인트 오브젝트 리스트를 저장
        /// </summary>
        /// <param name="strfilename"></param>
        public bool SetPolygonFromFile(string strfilename)
        {
                // Reads one "x,y" integer pair per line; fields after the second are ignored. Any
                // exception (missing file, bad number, a line without a comma) shows its message
                // in a dialog and returns false.
                try
                {
                    Stream st = new FileStream(strfilename, FileMode.Open);
                    StreamReader file = new StreamReader(st);

                    // The list is cleared before reading, so a failure partway through leaves only
                    // the points read so far.
                    polygon.Clear();
                    while (!file.EndOfStream)
                    {
                        string line = file.ReadLine();
                        string[] data = line.Split(',');
                        // int.Parse rejects decimal values such as "12.5", which sends control to
                        // the catch block.
                        polygon.Add(new TPoint(int.Parse(data[0]), int.Parse(data[1])));
                    }
                    return true;

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return false;
                }
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so MergePolygonSample later reverses,
        /// rotates and trims that same list, and the caller sees those changes.
        /// </summary>
        public void SetPolygonFromList(List<GeometryLibrary.TPoint> list)
        {
            polygon = list;
        }

        public void SetPolygonFromList(List<Point> list)
        {
            // If polygon was last set through the List<TPoint> overload, this Clear also empties
            // that caller's list, because both names refer to the same object.
            polygon.Clear();
            foreach (var item in list)
            {
                polygon.Add(new TPoint(Convert.ToInt32(item.X), Convert.ToInt32(item.Y)));
            }
        }

        /// <summary>
        /// Flattens every contour, in order, into one polygon with no separator; contours of 3 and
        /// 4 points give 7 points, the second contour directly after the first.
        /// </summary>
        public void SetPolygonFromList(Point[][] list)
        {
            polygon.Clear();
            for (int i = 0; i < list.Length; i++)
            {
                for (int j = 0; j < list[i].Length; j++)
                    polygon.Add(new TPoint(Convert.ToInt32(list[i][j].X), Convert.ToInt32(list[i][j].Y)));
            }
        }

        public void ClearPolygonData()
        {
            polygon.Clear();
        }
        #endregion

        #region Auto Path Function
        #region Public Methods

        #region CalculateAutoPathAngle
        /// <summary>
        /// Uses the dMergeDist property rather than a parameter. Without a base arc
        /// MergePolygonSample returns early, and merged_polygon keeps whatever an earlier call
        /// left, or stays null.
        /// </summary>
        public void CalculateAutoPathAngle(int ObjectN)
        {
            MergePolygonSample(dMergeDist);

            // The end index is end_point_index when MergePolygonSample set one for a sweep above
            // 360 degrees; otherwise it is the last merged index, so the whole merged path is
            // used.
            patheditor.GeneratePathWDegree(merged_polygon, ObjectN, end_point_index > 0 ? end_point_index : merged_polygon.Count - 1);

            paths = patheditor.GetAutoPathItem();
        }
        #endregion

        #region CalculateAutoPath

        #region Origin Rapid Path Preview RCC
        /// <summary>
        /// Autopath 의 세부 Parameter 값들 조정
        /// </summary>
        /// <param name="dMergeDist"></param>
        /// <param name="nMaxArcRadius"></param>
        /// <param name="nLineTolerance"></param>
        /// <param name="nArcTolerance"></param>
        public void CalculateAutoPath(double dMergeDist, uint nMaxArcRadius, uint nLineTolerance, uint nArcTolerance)
        {
            // The order matters: merge, then rearrange into rearranged_polygon, then generate.
            // GenerateAutoPath reads the rearranged list and the centre pixel that only FindEdge
            // sets.
            MergePolygonSample(dMergeDist);
            ReArrangePoints();
            patheditor.GenerateAutoPath(rearranged_polygon, nMaxArcRadius, nLineTolerance, nArcTolerance, (uint)DetectedContourCenterPixel.X, (uint)DetectedContourCenterPixel.Y);


            paths = patheditor.GetAutoPathItem();

        }
        #endregion

        #region Simple Path Preview RCC
        /// <summary>
        /// Runs the same merge, rearrange and generate steps as the four-argument overload with the
        /// same arguments, so both produce the same unsplit paths.
        /// </summary>
        public void CalculateAutoPath(double dMergeDist, uint nMaxArcRadius, uint nLineTolerance, uint nArcTolerance, double dRampingStartLength, double dRampingEndLength)
        {
            MergePolygonSample(dMergeDist);     
            ReArrangePoints();
            patheditor.GenerateAutoPath(rearranged_polygon, nMaxArcRadius, nLineTolerance, nArcTolerance, (uint)DetectedContourCenterPixel.X, (uint)DetectedContourCenterPixel.Y);
                      
            paths = patheditor.GetAutoPathItem(); // 아직 Split 하지 않은 Path Item list
        }

        /// <summary>
        /// Pixel 단위의 rearranged_polygon 배열들에 대해서 Pixel 단위로 Distance를 계산
        ///         RearrangePolygon               
        ///                 |        수축경로         |              정상경로                   |       수축경로        |
        /// --------------- dRampingStartLength --(ptIndexStart)--------------------------(ptIndexEnd)--- dRampingEndLength---
        /// 
        /// List <RearrangePolygon> = {수축 경로, 정상 경로, 수축 경로}으로 분리되어 결과값을 출력한다.
        /// 
        /// ---------dividend--------------ㅣ------divisor------|
        ///                                |* remainder*  |
        ///  
        /// </summary>
        /// <param name="dRampingStartLength"></param>
        /// <param name="dRampingEndLength"></param>
        /// <param name="lsRearrangedPolygon"></param>
        private void SplitReArrangedPolygonbyRampingLength(double dRampingStartLength, double dRampingEndLength, out List<List<GeometryLibrary.TPoint>> lsRearrangedPolygon)
        {
            // The out list is always created, so callers get an empty list rather than null when
            // the resolution is 0.
            lsRearrangedPolygon = new List<List<GeometryLibrary.TPoint>>();

            if (PixelResolution == 0)
                return;

            // Ramping Start / End Length. X축 방향에 대한 Pixel 거리
            double dPixelStartLength = dRampingStartLength / PixelResolution;
            // Converts the millimetre ramp lengths to pixel path lengths; at 0.01 mm per pixel a 2
            // mm ramp becomes 200 pixels.
            double dPixelEndLength = dRampingEndLength / PixelResolution;


            // 각 Ramping 경로에 대한 RearrangePolygon 의 Index
            int ptIndexStart = 0; // Ramping Start 경로에 대한 Index
            // Both split indices start at 0 and keep that value if the matching loop never passes
            // its ramp length.
            int ptIndexEnd = 0; // Ramping End 경로에 대한 Index


            double pixelLength = 0;

            /*
                         RearrangePolygon               
                                 |        수축경로         |              정상경로                   |       수축경로        |
             --------------- dRampingStartLength --(ptIndexStart)--------------------------(ptIndexEnd)--- dRampingEndLength---

             List <RearrangePolygon> = {수축 경로, 정상 경로, 수축 경로}으로 분리

             ---------dividend--------------ㅣ------divisor------|
                                            |* remainder*  |             
             */
            for (int i = 1; i < rearranged_polygon.Count; i++)
            {
                // Walks from the first point and adds up segment lengths. ptIndexStart becomes the
                // first index at which the running length exceeds the start ramp; with points
                // (0,0), (3,4), (6,8) the sums are 5 and 10, so a 7-pixel ramp gives index 2.
                double x = rearranged_polygon[i].x - rearranged_polygon[i - 1].x;
                double y = rearranged_polygon[i].y - rearranged_polygon[i - 1].y;

                pixelLength += Math.Sqrt(x * x + y * y);


                if (pixelLength > dPixelStartLength)
                {
                    ptIndexStart = i;
                    break;
                }
            }



            double pixelLength2 = 0;

            // Walks back from the last point. The loop stops at index 2, so the segment between
            // points 0 and 1 is never added to the end-ramp sum.
            for (int i = rearranged_polygon.Count - 1; i > 1; i--)
            {
                double x = rearranged_polygon[i].x - rearranged_polygon[i - 1].x;
                double y = rearranged_polygon[i].y - rearranged_polygon[i - 1].y;

                pixelLength2 += Math.Sqrt(x * x + y * y);

                if (pixelLength2 > dPixelEndLength)
                {
                    // ptIndexEnd is the index whose segment makes the running length from the end
                    // exceed the end ramp.
                    ptIndexEnd = i;
                    break;
                }
            }




            // The first piece holds indices 0 up to ptIndexStart − 1.
            lsRearrangedPolygon.Add(rearranged_polygon.GetRange(0, ptIndexStart));
            // The middle piece starts one point early and runs through ptIndexEnd, so it shares a
            // vertex with each neighbour; with 10 points, start 2 and end 7 the pieces cover 0–1,
            // 1–7 and 7–9.
            lsRearrangedPolygon.Add(rearranged_polygon.GetRange(ptIndexStart - 1, (ptIndexEnd - ptIndexStart) + 2));            

            lsRearrangedPolygon.Add(rearranged_polygon.GetRange(ptIndexEnd, rearranged_polygon.Count - ptIndexEnd));
    



        }
        #endregion
        #endregion


        #region GetAutoPath (Using... To Check) Vision

        /// <summary>
        /// Hands out the same list object stored in paths, not a copy, and null before any
        /// CalculateAutoPath call.
        /// </summary>
        public void GetAutoPath(out List<PathItem> lsPaths)
        {
            lsPaths = paths;
        }

        #endregion

        #region Conver ObjectAxis to Object Coord x,y [mm]
        /// <summary>
        /// Object Horizontal Image Center : nImageWidth / 2 [pixel]
        /// Object Vertical Image Center : nImageHeight / 2 [pixel]
        /// pixelX,pixelY : Object absolut position pixel.
        /// UPDest : Output Position in Object coordinate system.
        /// </summary>
        /// <param name="pixelX"></param>
        /// <param name="pixelY"></param>
        /// <param name="UPDest"></param>
        public void ConvertPixelAxisFromDrawingObjectAxis(UnitPoint DOPoint, out double pixelX, out double pixelY)
        {
            // Inverse of ConvertDrawingObjectAxis. With a 1000 × 800 image, 0.01 mm per pixel and
            // no offset, the point (1, 0.5) mm gives pixel x = 100 + 500 = 600 and y = −(50 − 400)
            // = 350.
            pixelX = (DOPoint.X - DrawingImageCenterOffsetX)/ PixelResolution + nImageWidth / 2;
            // The sign flip is needed because image rows grow downward while drawing Y grows
            // upward.
            pixelY = -((DOPoint.Y - DrawingImageCenterOffsetY) / PixelResolution - nImageHeight / 2);
        }

        /// <summary>
        /// Pixel to millimetre mapping around the image centre. With the example geometry, pixel
        /// (600, 350) gives x = 100 × 0.01 = 1.0 mm and y = (−350 + 400) × 0.01 = 0.5 mm.
        /// </summary>
        public void ConvertDrawingObjectAxis(long pixelX, long pixelY, out UnitPoint UPDest)
        {
            UnitPoint temp = new UnitPoint();

            double x = Convert.ToDouble(pixelX) - nImageWidth / 2;
            double y = -Convert.ToDouble(pixelY) + nImageHeight / 2;

            temp.X = x * PixelResolution + DrawingImageCenterOffsetX;
            temp.Y = y * PixelResolution + DrawingImageCenterOffsetY;

            UPDest = temp;
        }

        /// <summary>
        /// Same mapping as the long overload but keeps fractional pixel positions, such as a
        /// sub-pixel enclosing-circle centre.
        /// </summary>
        public void ConvertDrawingObjectAxis(float pixelX, float pixelY, out UnitPoint UPDest)
        {
            UnitPoint temp = new UnitPoint();

            double x = Convert.ToDouble(pixelX) - nImageWidth / 2;
            double y = -Convert.ToDouble(pixelY) + nImageHeight / 2;

            temp.X = x * PixelResolution + DrawingImageCenterOffsetX;
            temp.Y = y * PixelResolution + DrawingImageCenterOffsetY;

            UPDest = temp;
        }

        /// <summary>
        /// Scales a length only, with no centring, flip or offset, which is why it is used for
        /// radii.
        /// </summary>
        public void ConvertDrawingObjectAxis(int pixel, out float dDest)
        {
            dDest = (float)(Convert.ToDouble(pixel) * PixelResolution);
        }

        public void ConvertDrawingObjectAxis(float pixel, out float dDest)
        {
            dDest = pixel * (float)PixelResolution;
        }

        /// <summary>
        /// Builds a drawing Arc from a path arc item. The direction is copied from the base arc,
        /// not taken from the item; the centre and both ends are mapped to millimetres, and the
        /// radius is turned into an int pixel count before scaling.
        /// </summary>
        private void ConvertPathArcToDrawingArc(PathItem item, out Arc arc)
        {
            arc = new Arc();

            arc.Direction = this.m_OriginArc.Direction;

            UnitPoint Center, PF1, PF2;

            long x, y;
            item.GetCenter(out x, out y);
            ConvertDrawingObjectAxis(x, y, out Center);
            arc.Center = Center;

            item.GetStart(out x, out y);
            ConvertDrawingObjectAxis(x, y, out PF1);

            item.GetEnd(out x, out y);
            ConvertDrawingObjectAxis(x, y, out PF2);

            float radius;
            ConvertDrawingObjectAxis(Convert.ToInt32(item.GetRadius()), out radius);
            arc.Radius = radius;


            // Angles are taken in drawing axes, after the Y flip, and moved into 0–360; a start
            // point straight below the centre gives atan2 = −90, stored as 270.
            double StartAngle = Math.Atan2(PF1.Y - Center.Y, PF1.X - Center.X) * (180 / Math.PI);
            if (StartAngle < 0)
                StartAngle = StartAngle + 360;
            arc.StartAngle = (float)StartAngle;

            double EndAngle = Math.Atan2(PF2.Y - Center.Y, PF2.X - Center.X) * (180 / Math.PI);
            if (EndAngle < 0)
                arc.EndAngle = (float)(EndAngle + 360);
            else
                arc.EndAngle = (float)EndAngle;
        }

        /// <summary>
        /// This parameter hides the property of the same name. It sets the width only of lines
        /// built here; the ramping split builds its pieces with the fLineDefualtWidth property
        /// instead.
        /// </summary>
        public void ConvertPathItemToDrawingObjects(float fLineDefualtWidth, out List<IDrawObject> destDrawObjects)
        {            
            // RCC Ramping 구간 처리. Total = Ramping_In + Normal + Ramping_Out Interval
            List<IDrawObject> tempDrawObjects = new List<IDrawObject>();
            // Counts every path item, including types that are neither Line nor Arc, so the No
            // values skip any item that produced no object.
            int DrawingObjectIndex = 0;
            foreach (PathItem item in paths)
            {
                if (item.GetPathType() == PathItem._PathType.Line)
                {
                    UnitPoint ptStart, ptEnd;

                    long x, y;
                    item.GetStart(out x, out y);
                    ConvertDrawingObjectAxis(x, y, out ptStart);

                    item.GetEnd(out x, out y);
                    ConvertDrawingObjectAxis(x, y, out ptEnd);

                    Line tempLine = new Line(ptStart, ptEnd, fLineDefualtWidth, Color.Blue);
                    tempLine.No = DrawingObjectIndex;
                    tempLine.MadebyRCC = true;

                    tempDrawObjects.Add(tempLine);
                }
                else if (item.GetPathType() == PathItem._PathType.Arc)
                {
                    Arc arc;
                    ConvertPathArcToDrawingArc(item, out arc);

                    arc.No = DrawingObjectIndex;
                    arc.MadebyRCC = true;

                    tempDrawObjects.Add(arc);
                }
                else
                {
                }

                DrawingObjectIndex++;
            }

            // With ramping off the list built above comes back as is; with ramping on, the pieces
            // are renumbered from 0.
            SplitDrawingObjectRampingInterval(tempDrawObjects, out destDrawObjects);
        }

        /// <summary>
        /// srcDrawObjects에 대해서 총 길이에 대한 Ramping 구간을 분리한 List destDrawObjects 으로 반환한다.
        /// UI 상에서 Arc 클릭 시 노출
        /// </summary>
        /// <param name="srcDrawObjects">분리가 필요 없는 원본 DrawObjects</param>
        /// <param name="destDrawObjects">분리한 이후의 DrawObjects</param>
        public void SplitDrawingObjectRampingInterval(List<IDrawObject> srcDrawObjects, out List<IDrawObject> destDrawObjects)
        {
            // Returns the same list object, with No values and power ratios untouched, when
            // SetBaseArc found no usable ramping.
            if (bArcHasRamping == false)
            {
                destDrawObjects = srcDrawObjects;
                return;
            }

            // The rest works in stages: find where the start ramp ends and where the end ramp
            // begins, cut the start ramp into interval pieces, copy the middle objects, cut the
            // end ramp, then assign power ratios from each end.
            destDrawObjects = new List<IDrawObject>();

            // Running counter for the No of each output object, so the output is numbered 0, 1, 2…
            // in path order.
            int totalObjCount = 0; // 전체 Object


            /*
             srcDrawingObjects= {A,     B,          C,          D,      E,  ,F}
             
             [목적] A : 정상구간, B~E : Ramping 구간, F : 정상구간

             1. A를 Ramping In Interval 단위로 분리  
             A = a*interval + (A - a*interval)
             Ramping In Interval
                - 단위 : |----|
                
                - case 1 
                    |----------------A-----------------|
                    |----|----|----|----|-a|----|----|----|  a개
                    |---(A-a*interval)---|
            */

            // A 부분
            double totalLength = 0;
            double totalEndLength = 0;

            // Index of the source object inside which the start ramp ends; the middle copy begins
            // after it.
            int nRampingStartFirstIndex = 0;
            // Index of the source object inside which the end ramp begins. The middle copy stops
            // before it and the end-ramp cutting starts from it.
            int nRampingStartLastIndex = 0;

            // 출력 변수
            double remainingLength = 0;
            // Length of the part of the end-ramp object that lies before the end ramp. For object
            // lengths 4, 4, 4, 4 and a 6 mm end ramp, the backward sums are 4 and 8, so the index
            // is 2 and 2 mm stays in the normal part.
            double remainingEndLength = 0;


            // B~E
            for (int i = 0; i < srcDrawObjects.Count; i++)
            {
                // Forward scan for where the start ramp ends: for lengths 3, 3, 3 and a 4 mm ramp
                // the sums are 3 and 6, so the index is 1. Objects that are not Line are cast to
                // Arc, which throws for any other type.
                double objectLength = 0;
                if (srcDrawObjects[i] is Line)
                {
                    objectLength = ((Line)srcDrawObjects[i]).Distance;
                }
                else
                {
                    objectLength = ((Arc)srcDrawObjects[i]).Length;
                }

                totalLength += objectLength;

                // The comparison is strict; if the total never exceeds the ramp length, the index
                // stays 0.
                if (totalLength > m_RampingStartInfo.length)
                {
                    nRampingStartFirstIndex = i;
                    break;
                }
            }

            // F 부분
            // C~F+1
            for (int i = srcDrawObjects.Count - 1; i >= 0; i--)
            {
                double objectLength = 0;
                if (srcDrawObjects[i] is Line)
                {
                    objectLength = ((Line)srcDrawObjects[i]).Distance;
                }
                else
                {
                    objectLength = ((Arc)srcDrawObjects[i]).Length;
                }

                totalEndLength += objectLength;

                // Strict comparison as well; the overshoot becomes remainingEndLength, the
                // normal-part share of this object.
                if (totalEndLength > m_RampingEndInfo.length)
                {
                    nRampingStartLastIndex = i;
                    remainingEndLength = totalEndLength - m_RampingEndInfo.length;
                    break;
                }
            }

            // The accumulators are reused by the cutting stages, so they restart from zero.
            totalLength = 0;
            totalEndLength = 0;
            remainingLength = 0;


            // A 부분
            // 0~a,...,a~a*interval, a*interval~(A - a*interval)
            // 0~a,...,a~a*interval
            if(m_RampingStartInfo.length > 0)
            {
                // Cuts each start-ramp object into interval pieces. remainingLength carries the
                // unfilled part of the current interval into the next object, so an interval can
                // span two source objects.
                for (int index = 0; index <= nRampingStartFirstIndex; index++)
                {
                    // Once the cut pieces cover the start ramp length, no more objects are cut
                    // here.
                    if (totalLength >= m_RampingStartInfo.length)
                    {
                        remainingLength = 0;
                        break;
                    }
                    else
                    {
                        IDrawObject rampingStartObject = srcDrawObjects[index];

                        if (rampingStartObject is Line)
                        {                            
                            // Works on a new Line with the same end points, so the source object
                            // is not changed by the cutting.
                            UnitPoint pt1 = new UnitPoint(rampingStartObject.PF1);
                            UnitPoint pt2 = new UnitPoint(rampingStartObject.PF2);
                            Line tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                            // A positive remainder means the previous object ended partway through
                            // an interval, so this object first completes that interval.
                            if (remainingLength > 0)
                            {
                                // The whole line fits in the unfinished interval; it is emitted
                                // uncut and the remainder shrinks by its length.
                                if(tempLine.Distance < remainingLength)
                                {
                                    remainingLength -= tempLine.Distance;

                                    tempLine.No = totalObjCount++;
                                    tempLine.MadebyRCC = true;
                                    destDrawObjects.Add(tempLine);

                                    totalLength += tempLine.Distance;

                                    continue;
                                }
                                else
                                {
                                    // Shortening the line to the remainder completes the interval;
                                    // the shortened line's PF2 is then taken as the start of the
                                    // rest.
                                    tempLine.Distance = remainingLength;
                                    remainingLength = 0;
                                }

                                tempLine.No = totalObjCount++;
                                tempLine.MadebyRCC = true;
                                destDrawObjects.Add(tempLine);

                                totalLength += tempLine.Distance;

                                //이 위까지는, 총 길이에 대한 checking을 안함. 첫데이터가 0 이하에 있을 경우가 생각이 안나서 그럼.
                                pt1 = new UnitPoint(tempLine.PF2);
                               
                                // If the ramp is already covered after completing the interval,
                                // the rest of the line goes out as one normal piece and cutting
                                // stops.
                                if(totalLength >= m_RampingStartInfo.length)
                                {
                                    tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);
                                    tempLine.No = totalObjCount++;
                                    tempLine.MadebyRCC = true;
                                    destDrawObjects.Add(tempLine);

                                    remainingLength = 0;
                                    break;
                                }
                            }

                            tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                            // Cuts whole intervals off the front. A 2.5 mm line with 1 mm
                            // intervals gives pieces of 1 and 1, and the last 0.5 mm is emitted
                            // below.
                            while (tempLine.Distance > m_RampingStartInfo.Intervallength)
                            {
                                tempLine.Distance = m_RampingStartInfo.Intervallength;
                                remainingLength = 0;

                                tempLine.No = totalObjCount++;
                                tempLine.MadebyRCC = true;
                                destDrawObjects.Add(tempLine);

                                totalLength += tempLine.Distance;

                                pt1 = new UnitPoint(tempLine.PF2);
                                tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                                // Stops cutting as soon as the ramp is covered; the leftover is
                                // emitted as a single piece below.
                                if (totalLength >= m_RampingStartInfo.length)
                                {
                                    remainingLength = 0;
                                    break;
                                }
                            }

                            tempLine.No = totalObjCount++;
                            tempLine.MadebyRCC = true;
                            destDrawObjects.Add(tempLine);

                            totalLength += tempLine.Distance;

                            if (totalLength >= m_RampingStartInfo.length)
                            {
                                remainingLength = 0;
                                break;
                            }

                            // The last piece was shorter than an interval, so the shortfall is
                            // carried into the next object; 0.5 mm left with a 1 mm interval
                            // carries 0.5 mm.
                            remainingLength = m_RampingStartInfo.Intervallength - tempLine.Distance;
                        }
                        else if (rampingStartObject is Arc)
                        {
                            UnitPoint pt1 = new UnitPoint(rampingStartObject.PF1);
                            UnitPoint pt2 = new UnitPoint(rampingStartObject.PF2);
                            // A clone keeps the centre, radius and direction, so shortening it by
                            // Length keeps it on the same circle.
                            Arc tempArc = (Arc)rampingStartObject.Clone();

                            if (remainingLength > 0)
                            {
                                if (tempArc.Length < remainingLength)
                                {
                                    remainingLength -= tempArc.Length;

                                    tempArc.No = totalObjCount++;
                                    tempArc.MadebyRCC = true;
                                    destDrawObjects.Add(tempArc);

                                    totalLength += tempArc.Length;

                                    continue;
                                }
                                else
                                {
                                    // pt2 keeps the arc's original end before Length shortens the
                                    // clone, so the rest of the arc can be rebuilt from the cut
                                    // point to that end.
                                    pt2 = new UnitPoint(tempArc.PF2.X, tempArc.PF2.Y);
                                    tempArc.Length = (float)remainingLength;
                                    remainingLength = 0;
                                }

                                tempArc.No = totalObjCount++;
                                tempArc.MadebyRCC = true;
                                destDrawObjects.Add(tempArc);

                                totalLength += tempArc.Length;

                                //이 위까지는, 총 길이에 대한 checking을 안함. 첫데이터가 0 이하에 있을 경우가 생각이 안나서 그럼.
                                pt1 = new UnitPoint(tempArc.PF2);

                                if (totalLength >= m_RampingStartInfo.length)
                                {
                                    tempArc = (Arc)rampingStartObject.Clone();

                                    // The rest of the arc runs from the cut point to the original
                                    // end and goes out uncut because the ramp is covered.
                                    tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                                    tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                                    tempArc.No = totalObjCount++;
                                    tempArc.MadebyRCC = true;
                                    destDrawObjects.Add(tempArc);

                                    remainingLength = 0;
                                    break;
                                }
                            }

                            tempArc = (Arc)rampingStartObject.Clone();
                            tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                            
                            // Same interval cutting as for lines: each pass cuts one interval,
                            // then rebuilds the remainder from the cut point to the saved end.
                            while (tempArc.Length > m_RampingStartInfo.Intervallength)
                            {
                                pt2 = new UnitPoint(tempArc.PF2.X, tempArc.PF2.Y);

                                tempArc.Length = (float)m_RampingStartInfo.Intervallength;
                                remainingLength = 0;

                                tempArc.No = totalObjCount++;
                                tempArc.MadebyRCC = true;
                                destDrawObjects.Add(tempArc);

                                totalLength += tempArc.Length;

                                pt1 = new UnitPoint(tempArc.PF2);
                                tempArc = (Arc)rampingStartObject.Clone();
                                tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                                tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                                if (totalLength >= m_RampingStartInfo.length)
                                {
                                    remainingLength = 0;
                                    break;
                                }
                            }

                            tempArc.No = totalObjCount++;
                            tempArc.MadebyRCC = true;
                            destDrawObjects.Add(tempArc);

                            totalLength += tempArc.Length;

                            if (totalLength >= m_RampingStartInfo.length)
                            {
                                remainingLength = 0;
                                // Records where the ramp actually ended, so the middle copy starts
                                // right after this object.
                                nRampingStartFirstIndex = index;
                                break;
                            }

                            remainingLength = m_RampingStartInfo.Intervallength - tempArc.Length;
                        }
                        else
                        {
                        }
                    }
                }
            }
            else
            {
                //(m_RampingStartInfo.length == 0)
                --nRampingStartFirstIndex;
            }


            // Ramping 이 0 인 경우, Normal 부분에  처리 되지 않기 떄문에, +1 을 Normal에 추가시켜준다. 
            if (m_RampingStartInfo.length > 0 && m_RampingEndInfo.length == 0)
                ++nRampingStartLastIndex;


            // Ramping start 의 마지막 Index 부터 mid Ramping 1 ~ RampingEnd Num - 1  까지
            for (int index = nRampingStartFirstIndex + 1; index < nRampingStartLastIndex; index++)
            {
                IDrawObject normalObject = srcDrawObjects[index];
                normalObject.No = totalObjCount++;
                if (normalObject is Line)
                {
                    ((Line)normalObject).MadebyRCC = true;
                }
                else if (normalObject is Arc)
                {
                    ((Arc)normalObject).MadebyRCC = true;
                }
                else
                {
                }
                
                destDrawObjects.Add(normalObject);
            }

            if (m_RampingEndInfo.length > 0)
            {
                remainingLength = 0;
                totalEndLength = 0;

                // The object in which the end ramp starts is split into its normal share
                // (remainingEndLength) followed by interval pieces.
                IDrawObject rampingEndObject = srcDrawObjects[nRampingStartLastIndex];

                if (rampingEndObject is Line)
                {
                    UnitPoint pt1 = new UnitPoint(rampingEndObject.PF1);
                    UnitPoint pt2 = new UnitPoint(rampingEndObject.PF2);
                    Line tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                    // First piece: the normal share of this line, for example 2 mm of a 4 mm line,
                    // with the remaining 2 mm cut into intervals after it.
                    tempLine.Distance = remainingEndLength;
                    remainingLength = 0;

                    tempLine.No = totalObjCount++;
                    tempLine.MadebyRCC = true;
                    destDrawObjects.Add(tempLine);

                    pt1 = new UnitPoint(tempLine.PF2);

                    tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                    // Cuts full end-ramp intervals until the rest is shorter than one interval or
                    // the end ramp is covered.
                    while (tempLine.Distance > m_RampingEndInfo.Intervallength)
                    {
                        tempLine.Distance = m_RampingEndInfo.Intervallength;
                        remainingLength = 0;

                        tempLine.No = totalObjCount++;
                        tempLine.MadebyRCC = true;
                        destDrawObjects.Add(tempLine);

                        totalEndLength += tempLine.Distance;

                        pt1 = new UnitPoint(tempLine.PF2);
                        tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                        if (totalEndLength >= m_RampingEndInfo.length)
                        {
                            remainingLength = 0;
                            break;
                        }
                    }

                    tempLine.No = totalObjCount++;
                    tempLine.MadebyRCC = true;
                    destDrawObjects.Add(tempLine);

                    totalEndLength += tempLine.Distance;

                    // A short last piece leaves a shortfall that carries into the next object, so
                    // intervals stay evenly spaced across the object boundary.
                    if (totalEndLength >= m_RampingEndInfo.length)
                        remainingLength = 0;
                    else
                        remainingLength = m_RampingEndInfo.Intervallength - tempLine.Distance;
                }
                else if (rampingEndObject is Arc)
                {
                    UnitPoint pt1 = new UnitPoint(rampingEndObject.PF1);
                    UnitPoint pt2 = new UnitPoint(rampingEndObject.PF2);
                    Arc tempArc = (Arc)rampingEndObject.Clone();
                    // The clone is shortened to the normal share; its PF2 then becomes the start
                    // of the ramp part of the same arc.
                    tempArc.Length = (float)remainingEndLength;
                    remainingLength = 0;

                    tempArc.No = totalObjCount++;
                    tempArc.MadebyRCC = true;
                    destDrawObjects.Add(tempArc);

                    pt1 = new UnitPoint(tempArc.PF2);

                    tempArc = (Arc)rampingEndObject.Clone();
                    tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                    tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                    while (tempArc.Length > m_RampingEndInfo.Intervallength)
                    {
                        tempArc.Length = (float)m_RampingEndInfo.Intervallength;
                        remainingLength = 0;

                        tempArc.No = totalObjCount++;
                        tempArc.MadebyRCC = true;
                        destDrawObjects.Add(tempArc);

                        totalEndLength += tempArc.Length;

                        pt1 = new UnitPoint(tempArc.PF2);
                        tempArc = (Arc)rampingEndObject.Clone();
                        tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                        tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                        if (totalEndLength >= m_RampingEndInfo.length)
                        {
                            remainingLength = 0;
                            break;
                        }
                    }

                    // A last arc piece is emitted only when it has length and the end ramp is not
                    // yet covered.
                    if ((tempArc.Length > 0) && (totalEndLength < m_RampingEndInfo.length))
                    {
                        tempArc.No = totalObjCount++;
                        tempArc.MadebyRCC = true;
                        destDrawObjects.Add(tempArc);

                        totalEndLength += tempArc.Length;

                        remainingLength = m_RampingEndInfo.Intervallength - tempArc.Length;
                    }
                }

                // Ramping end 의 다음 Index 부터 끝까지
                for (int index = nRampingStartLastIndex + 1; index < srcDrawObjects.Count; index++)
                {
                    if(totalEndLength >= m_RampingEndInfo.length)
                    {
                        remainingLength = 0;
                        break;
                    }

                    rampingEndObject = srcDrawObjects[index];

                    if (rampingEndObject is Line)
                    {
                        UnitPoint pt1 = new UnitPoint(rampingEndObject.PF1);
                        UnitPoint pt2 = new UnitPoint(rampingEndObject.PF2);
                        Line tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                        // Completes an interval left open by the previous object before starting
                        // new intervals.
                        if (remainingLength > 0)
                        {
                            if (tempLine.Distance < remainingLength)
                            {
                                remainingLength -= tempLine.Distance;

                                tempLine.No = totalObjCount++;
                                tempLine.MadebyRCC = true;
                                destDrawObjects.Add(tempLine);

                                totalEndLength += tempLine.Distance;

                                continue;
                            }
                            else
                            {
                                tempLine.Distance = remainingLength;
                                remainingLength = 0;

                                tempLine.No = totalObjCount++;
                                tempLine.MadebyRCC = true;
                                destDrawObjects.Add(tempLine);

                                totalEndLength += tempLine.Distance;

                                pt1 = new UnitPoint(tempLine.PF2);

                                // 이 부분은 End 길이를 넘어갔기 때문에 다시 Line을 만들고 break.
                                if (totalEndLength >= m_RampingEndInfo.length)
                                {
                                    tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);
                                    tempLine.No = totalObjCount++;
                                    tempLine.MadebyRCC = true;
                                    destDrawObjects.Add(tempLine);

                                    remainingLength = 0;
                                    break;
                                }
                            }
                        }

                        tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                        while (tempLine.Distance > m_RampingEndInfo.Intervallength)
                        {
                            tempLine.Distance = m_RampingEndInfo.Intervallength;
                            remainingLength = 0;

                            tempLine.No = totalObjCount++;
                            tempLine.MadebyRCC = true;
                            destDrawObjects.Add(tempLine);

                            totalEndLength += tempLine.Distance;

                            pt1 = new UnitPoint(tempLine.PF2);
                            tempLine = new Line(pt1, pt2, fLineDefualtWidth, Color.Blue);

                            if (totalEndLength >= m_RampingEndInfo.length)
                            {
                                remainingLength = 0;
                                break;
                            }
                        }

                        tempLine.No = totalObjCount++;
                        tempLine.MadebyRCC = true;
                        destDrawObjects.Add(tempLine);

                        totalEndLength += tempLine.Distance;

                        if (totalEndLength >= m_RampingEndInfo.length)
                        {
                            remainingLength = 0;
                            break;
                        }

                        remainingLength = m_RampingEndInfo.Intervallength - tempLine.Distance;
                    }
                    else if (rampingEndObject is Arc)
                    {
                        UnitPoint pt1 = new UnitPoint(rampingEndObject.PF1);
                        UnitPoint pt2 = new UnitPoint(rampingEndObject.PF2);
                        Arc tempArc = (Arc)rampingEndObject.Clone();

                        if (remainingLength > 0)
                        {
                            if (tempArc.Length < remainingLength)
                            {
                                remainingLength -= tempArc.Length;

                                tempArc.No = totalObjCount++;
                                tempArc.MadebyRCC = true;
                                destDrawObjects.Add(tempArc);

                                totalEndLength += tempArc.Length;

                                continue;
                            }
                            else
                            {
                                tempArc.Length = (float)remainingLength;
                                remainingLength = 0;

                                tempArc.No = totalObjCount++;
                                tempArc.MadebyRCC = true;
                                destDrawObjects.Add(tempArc);

                                totalEndLength += tempArc.Length;

                                pt1 = new UnitPoint(tempArc.PF2);

                                if (totalEndLength >= m_RampingEndInfo.length)
                                {
                                    tempArc = (Arc)rampingEndObject.Clone();

                                    tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                                    tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                                    tempArc.No = totalObjCount++;
                                    tempArc.MadebyRCC = true;
                                    destDrawObjects.Add(tempArc);

                                    remainingLength = 0;
                                    break;
                                }
                            }
                        }

                        tempArc = (Arc)rampingEndObject.Clone();
                        tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                        tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                        // Arc pieces are cut the same way as lines, each new clone spanning from
                        // the last cut point to the saved original end.
                        while (tempArc.Length > m_RampingEndInfo.Intervallength)
                        {
                            tempArc.Length = (float)m_RampingEndInfo.Intervallength;
                            remainingLength = 0;

                            tempArc.No = totalObjCount++;
                            tempArc.MadebyRCC = true;
                            destDrawObjects.Add(tempArc);

                            totalEndLength += tempArc.Length;

                            pt1 = new UnitPoint(tempArc.PF2);
                            tempArc = (Arc)rampingEndObject.Clone();
                            tempArc.PF1 = new System.Drawing.PointF((float)pt1.X, (float)pt1.Y);
                            tempArc.PF2 = new System.Drawing.PointF((float)pt2.X, (float)pt2.Y);

                            if (totalEndLength >= m_RampingEndInfo.length)
                            {
                                remainingLength = 0;
                                break;
                            }
                        }

                        // Unlike the line branch, an arc leftover is dropped here when the end
                        // ramp is already covered.
                        if (totalEndLength < m_RampingEndInfo.length)
                        {
                            tempArc.No = totalObjCount++;
                            tempArc.MadebyRCC = true;
                            destDrawObjects.Add(tempArc);

                            totalEndLength += tempArc.Length;
                        }

                        if (totalEndLength >= m_RampingEndInfo.length)
                        {
                            remainingLength = 0;
                            break;
                        }

                        remainingLength = m_RampingEndInfo.Intervallength - tempArc.Length;
                    }
                    else
                    {
                    }

                }
            }

            // Assigns start-ramp power from the distance at which each piece starts: ratio = Ch1 +
            // (1 − Ch1) × distance / ramp length, clamped to 0–1. With Ch1 0.2, a 4 mm ramp and 1
            // mm pieces this gives 0.2, 0.4, 0.6 and 0.8, then 1.0.
            totalLength = 0;
            totalEndLength = 0;

            for (int i = 0; i < destDrawObjects.Count; i++)
            {
                IDrawObject obj = destDrawObjects[i];

                // Pieces that start at or past the ramp length get full power. With no start ramp
                // this holds from the first piece, so every piece gets 1.0 here.
                if (totalLength >= m_RampingStartInfo.length)
                {
                    if (obj is Line)
                    {
                        Line tempObj = (Line)obj;
                        tempObj.RCC_PowerRatio = 1.0f;
                    }
                    if (obj is Arc)
                    {
                        Arc tempObj = (Arc)obj;
                        tempObj.RCC_PowerRatio = 1.0f;
                    }
                }
                else
                {
                    float PowerRatio = (float)((1 - m_RampingStartInfo.PowerRatioCh1) * totalLength / m_RampingStartInfo.length + m_RampingStartInfo.PowerRatioCh1);

                    if (PowerRatio < 0.0f)
                    {
                        PowerRatio = 0.0f;
                    }
                    else if (PowerRatio > 1.0f)
                    {
                        PowerRatio = 1.0f;
                    }

                    if (obj is Line)
                    {
                        Line tempObj = (Line)obj;
                        totalLength += tempObj.Distance;
                        tempObj.RCC_PowerRatio = PowerRatio;
                    }
                    if (obj is Arc)
                    {
                        Arc tempObj = (Arc)obj;
                        totalLength += tempObj.Length;
                        tempObj.RCC_PowerRatio = PowerRatio;
                    }
                }
            }

            // Last Part
            for (int i = destDrawObjects.Count - 1; i > 0; i-- )
            {
                // The comparison is strict, so the piece that starts exactly at the ramp length
                // from the end is still assigned, and gets 1.0.
                if (totalEndLength > m_RampingEndInfo.length)
                {
                    break;
                }

                IDrawObject obj = destDrawObjects[i];
                float PowerRatio = (float)((1 - m_RampingEndInfo.PowerRatioCh1) * totalEndLength / m_RampingEndInfo.length + m_RampingEndInfo.PowerRatioCh1);
                if (PowerRatio < 0.0f)
                {
                    PowerRatio = 0.0f;
                }
                else if (PowerRatio > 1.0f)
                {
                    PowerRatio = 1.0f;
                }

                if (obj is Line)
                {
                    Line tempObj = (Line)obj;
                    totalEndLength += tempObj.Distance;
                    tempObj.RCC_PowerRatio = PowerRatio;
                }
                if (obj is Arc)
                {
                    Arc tempObj = (Arc)obj;
                    totalEndLength += tempObj.Length;
                    tempObj.RCC_PowerRatio = PowerRatio;
                }
            }
        }
        #endregion


        #region CheckInterlockDrawingObjectPosition
        /// <summary>
        /// CalculateAutoPath 에서 생성된 DrawingObject 들에 대해 Interlock
        /// </summary>
        /// <param name="lsDrawObjects"></param>
        /// <returns></returns>
        public bool CheckInterlockDrawingObjectPosition(List<IDrawObject> lsDrawObjects)
        {
            // Distances are taken in drawing millimetres, so the checks need both the base arc and
            // the detected centre in the same axes.
            Func<double, double, double> distCalculator = (x, y) => { return Math.Sqrt(x * x + y * y); };
            // Open interval (−range, range): a difference equal to the range fails, and a range of
            // 0 always fails.
            Func<double, double, bool> diffChecker = (x, range) => { if(x < range && x > -range) return true; else return false; };

           
            // Every check runs and logs even after a failure, so one call reports every violation
            // rather than only the first.
            bool bInterlock = true;

            dPathLengthSum = 0;

            foreach (IDrawObject item in lsDrawObjects)
            {
                if(item is Line)
                {
                    Line line = (Line)item;

                    dPathLengthSum += line.Distance;

                    // Each line end must lie within the distance range of the base arc radius
                    // measured from the detected centre; with radius 20 and range 1, a distance of
                    // 20.5 passes and 21.2 fails.
                    if (diffChecker(distCalculator(line.P1.X - DetectedContourCenter.X, line.P1.Y - DetectedContourCenter.Y) - m_OriginArc.Radius, dInterlockDistRange) == false)
                    {
                        Log.E($"[RCCCheckInterlock] Distance interlock Range Over, Distance(LinePF1, Center) - Distance(ArcRadius) : {distCalculator(line.P1.X - DetectedContourCenter.X, line.P1.Y - DetectedContourCenter.Y) - m_OriginArc.Radius} mm", "CheckInterlockDrawingObjectPosition");
                        bInterlock = false;
                    }

                    if (diffChecker(distCalculator(line.P2.X - DetectedContourCenter.X, line.P2.Y - DetectedContourCenter.Y) - m_OriginArc.Radius, dInterlockDistRange) == false)
                    {
                        Log.E($"[RCCCheckInterlock] Distance interlock Range Over, Distance(LinePF2, Center) - Distance(ArcRadius) : {distCalculator(line.P2.X - DetectedContourCenter.X, line.P2.Y - DetectedContourCenter.Y) - m_OriginArc.Radius} mm", "CheckInterlockDrawingObjectPosition");
                        bInterlock = false;
                    }
                }
                else if(item is Arc)
                {
                    Arc arc = (Arc)item;

                    dPathLengthSum += arc.Length;

                    // Arcs are checked through PF1 and PF2, the same end-point test as lines.
                    if (diffChecker(distCalculator(arc.PF1.X - DetectedContourCenter.X, arc.PF1.Y - DetectedContourCenter.Y) - m_OriginArc.Radius, dInterlockDistRange) == false)
                    {
                        Log.E($"[RCCCheckInterlock] Distance interlock Range Over, Distance(ArcPF1, Center) - Distance(ArcRadius) : {distCalculator(arc.PF1.X - DetectedContourCenter.X, arc.PF1.Y - DetectedContourCenter.Y) - m_OriginArc.Radius} mm", "CheckInterlockDrawingObjectPosition");
                        bInterlock = false;
                    }

                    if (diffChecker(distCalculator(arc.PF2.X - DetectedContourCenter.X, arc.PF2.Y - DetectedContourCenter.Y) - m_OriginArc.Radius, dInterlockDistRange) == false)
                    {
                        Log.E($"[RCCCheckInterlock] Distance interlock Range Over, Distance(ArcPF2, Center) - Distance(ArcRadius) : {distCalculator(arc.PF2.X - DetectedContourCenter.X, arc.PF2.Y - DetectedContourCenter.Y) - m_OriginArc.Radius} mm", "CheckInterlockDrawingObjectPosition");
                        bInterlock = false;
                    }

                    
                    // Each arc piece may be at most dInterlockArcLength long; a length equal to
                    // the limit passes.
                    if (arc.Length > dInterlockArcLength)
                    {
                        Log.E($"[RCCCheckInterlock] Distance interlock Range Over, ArcLength : { arc.Length } mm", "CheckInterlockDrawingObjectPosition");
                        bInterlock = false;
                    }
                }
                else
                {
                }
            }

            // The summed length of all checked objects must match the base arc length within the
            // length range.
            if (diffChecker(dPathLengthSum - m_OriginArc.Length, dInterlockLengthDiffRange) == false)
            {
                Log.E($"[RCCCheckInterlock] Distance interlock Range Over, TotalPathLength - OriginArcLength : {dPathLengthSum - m_OriginArc.Length} mm", "CheckInterlockDrawingObjectPosition");
                bInterlock = false;
            }

            // X and Y of the centre shift are checked separately, so a diagonal shift can pass
            // even if its full distance exceeds the range.
            if (diffChecker(m_OriginArc.Center.X - DetectedContourCenter.X, dInterlockCenterXYDiffRange) == false)
            {
                Log.E("[RCCCheckInterlock] Distance interlock Range Over, OriginArcCenterX - DetectEdgeCenterX : " + (m_OriginArc.Center.X - DetectedContourCenter.X).ToString("F2") + " mm", "CheckInterlockDrawingObjectPosition");
                bInterlock = false;
            }
            if (diffChecker(m_OriginArc.Center.Y - DetectedContourCenter.Y, dInterlockCenterXYDiffRange) == false)
            {
                Log.E("[RCCCheckInterlock] Distance interlock Range Over, OriginArcCenterY - DetectEdgeCenterY : " + (m_OriginArc.Center.Y - DetectedContourCenter.Y).ToString("F2") + " mm", "CheckInterlockDrawingObjectPosition");
                bInterlock = false;
            }

            return bInterlock;
        }
        #endregion

        #region SaveDrawingObjectsToCSV
        /// <summary>
        /// CalculateAutoPath 로 생성한 DrawingObject 의 좌표와 스캔 파라미터 리스트를 table 데이터로 만들어서, CSV으로 저장합니다.
        /// </summary>
        /// <param name="lsDrawObjects"></param>
        /// <param name="strMode"></param>
        /// <returns></returns>
        public bool SaveDrawingObjectsToCSV(List<IDrawObject> lsDrawObjects, string strMode)
        {
            // Builds one table row per drawing object and writes it as CSV; the file name is the
            // mode plus a millisecond timestamp.
            var dt = new DataTable();

            string[] strColumLabels = {"No",
                "Line_P1X", "Line_P1Y", "Line_P2X", "Line_P2Y",
                "Arc_P1X", "Arc_P1Y", "Arc_P2X", "Arc_P2Y", "Arc_CenterX", "Arc_CenterY", "Arc_StartAngle", "Arc_EndAngle", "Arc_SweepAngle",
                "Length", "PowerRatio" };

            // An Index column comes first, so each row has 17 values: Index, No, four line fields,
            // nine arc fields, Length and PowerRatio.
            dt.Columns.Add(new DataColumn("Index", typeof(int)));

			foreach (var row in strColumLabels)
			{
                if (row == "No")
                    dt.Columns.Add(new DataColumn(row, typeof(int)));
                else
				    dt.Columns.Add(new DataColumn(row, typeof(double)));
			}

            for(int i = 0; i < lsDrawObjects.Count; i++)
            {
                DataRow dr = dt.NewRow();
                int curRowIndex = dt.Rows.Count;
                object[] objs = new object[strColumLabels.Length + 1];
                // Every cell starts at 0, so line rows show zero arc columns and arc rows show
                // zero line columns.
                for (int j = 0; j < objs.Length; j++) objs[j] = 0;
                // Index and No are written 1-based, so the object with No 0 appears as 1.
                objs[0] = curRowIndex + 1;

                if (lsDrawObjects[i] is Line)
                {
                    var objLine = lsDrawObjects[i] as CoreUnit.Control.UserControl.Canvas.Line;

                    objs[1] = objLine.No + 1;

                    objs[2] = Math.Round(objLine.P1.X, 4);
                    objs[3] = Math.Round(objLine.P1.Y, 4);
                    objs[4] = Math.Round(objLine.P2.X, 4);
                    objs[5] = Math.Round(objLine.P2.Y, 4);

                    // Positions 15 and 16 hold Length and PowerRatio, matching the label order
                    // after the leading Index column.
                    objs[15] = Math.Round(objLine.Distance, 4);
                    objs[16] = Math.Round(objLine.RCC_PowerRatio, 4);
                }
                else if (lsDrawObjects[i] is Arc)
                {
                    var objArc = lsDrawObjects[i] as CoreUnit.Control.UserControl.Canvas.Arc;

                    objs[1] = objArc.No + 1;

                    objs[6] = Math.Round(objArc.PF1.X, 4);
                    objs[7] = Math.Round(objArc.PF1.Y, 4);
                    objs[8] = Math.Round(objArc.PF2.X, 4);
                    objs[9] = Math.Round(objArc.PF2.Y, 4);

                    objs[10] = Math.Round(objArc.Center.X, 4);
                    objs[11] = Math.Round(objArc.Center.Y, 4);
                    objs[12] = Math.Round(objArc.StartAngle, 4);
                    objs[13] = Math.Round(objArc.EndAngle, 4);
                    objs[14] = Math.Round(objArc.SweepAngle, 4);

                    objs[15] = Math.Round(objArc.Length, 4);
                    objs[16] = Math.Round(objArc.RCC_PowerRatio, 4);
                }
                dr.ItemArray = objs;

                dt.Rows.Add(dr);
            }

            // The folder comes from the DATA_PATH application setting, under
            // _device\_drawobject\DrawObject.
            string str_DataPath = System.Configuration.ConfigurationManager.AppSettings.Get("DATA_PATH");
            string path_Group = Path.Combine(str_DataPath, "_device", "_drawobject", "DrawObject");



            string totalFileName = path_Group + $@"\{strMode}_{DateTime.Now.ToString("yyyyMMdd_HHmmss.fff")}.csv";
            ExcelManagementUnit.ExportToCSV(totalFileName, dt, ",", false);

            // Reports true whenever ExportToCSV returns without throwing.
            return true;
        }
        #endregion

        #endregion


        #region Data Processing
        /// <summary>
        /// MergeDist 이상의 Distance 가 존재하는 경우, 병합
        /// </summary>
        /// <param name="polygon"></param>
        public void MergePolygonSample(double dMergeDist)
        {            
            // Without a base arc nothing happens, and merged_polygon keeps its earlier value.
            if (m_OriginArc == null) return;

            // Set below only for sweeps over 360; otherwise CalculateAutoPathAngle splits the whole path.
            end_point_index = 0;

            // Reverses the point order in place when the polygon turns against the base arc, so the
            // point order follows the arc direction. Pixel rows grow downward, so a positive signed
            // area in pixels is a clockwise turn in drawing axes (FindEdge's contour turns so).
            if ((m_OriginArc.Direction == Arc.eDirection.CW) != (Cv2.ContourArea(polygon.Select(p => new Point(p.x, p.y)), true) > 0)) polygon.Reverse();

            // The start point is taken on a circle around the detected centre, using the base
            // arc's radius and start angle, then mapped to pixels so it can be compared with the
            // contour.
            double tmpPxlX, tmpPxlY;

            CalAnglePoint(DetectedContourCenter.X, DetectedContourCenter.Y, m_OriginArc.Radius, m_OriginArc.StartAngle, out tmpPxlX, out tmpPxlY);
            ConvertPixelAxisFromDrawingObjectAxis(new UnitPoint(tmpPxlX, tmpPxlY), out tmpPxlX, out tmpPxlY);

            //find start point
            List<double> dist_list = new List<double>();
            for (int i = 0; i < polygon.Count; i++)
            {
                dist_list.Add(Math.Sqrt(Math.Pow(Convert.ToDouble(polygon[i].x) - tmpPxlX, 2) + Math.Pow(Convert.ToDouble(polygon[i].y) - tmpPxlY, 2)));
            }
            // On a tie, IndexOf picks the first nearest point. An empty polygon makes Min throw.
            double m_dist = dist_list.Min();
            int m_index = dist_list.IndexOf(m_dist);
            // Rotates the list so the point after the nearest one comes first and the nearest one
            // becomes last; with 6 points and nearest index 2 the order becomes 3, 4, 5, 0, 1, 2.
            var subpolygon = polygon.GetRange(0, m_index + 1);
            polygon.RemoveRange(0, m_index + 1);
            polygon.AddRange(subpolygon);

            // Sweeps above 360 degrees extend past one loop, sweeps below 360 degrees cut the loop
            // short, and exactly 360 closes it.
            if (m_OriginArc.AbsSweepAngle > 360) // START - END
            {
                double tmpPxlX2, tmpPxlY2;

                CalAnglePoint(DetectedContourCenter.X, DetectedContourCenter.Y, m_OriginArc.Radius, m_OriginArc.EndAngle, out tmpPxlX2, out tmpPxlY2);
                ConvertPixelAxisFromDrawingObjectAxis(new UnitPoint(tmpPxlX2, tmpPxlY2), out tmpPxlX2, out tmpPxlY2);

                //find end point
                List<double> dist_list2 = new List<double>();
                for (int i = 0; i < polygon.Count; i++)
                {
                    dist_list2.Add(Math.Sqrt(Math.Pow(Convert.ToDouble(polygon[i].x) - tmpPxlX2, 2) + Math.Pow(Convert.ToDouble(polygon[i].y) - tmpPxlY2, 2)));
                }
                double m_dist2 = dist_list2.Min();
                int m_index2 = dist_list2.IndexOf(m_dist2);
                // Records where the loop closes, as an index into the merged polygon that
                // GeneratePathWDegree receives.
                patheditor.MergePoints(polygon, out List<TPoint> loop, dMergeDist);
                this.end_point_index = loop.Count - 1;
                // Appends the first points again up to the nearest end point, so the path runs on
                // past the closing point; 100 points with end index 20 give 121.
                var subpolygon2 = polygon.GetRange(0, m_index2 + 1);                
                polygon.AddRange(subpolygon2);
            }
            else if (m_OriginArc.AbsSweepAngle < 360)
            {
                double tmpPxlX2, tmpPxlY2;

                CalAnglePoint(DetectedContourCenter.X, DetectedContourCenter.Y, m_OriginArc.Radius, m_OriginArc.EndAngle, out tmpPxlX2, out tmpPxlY2);
                ConvertPixelAxisFromDrawingObjectAxis(new UnitPoint(tmpPxlX2, tmpPxlY2), out tmpPxlX2, out tmpPxlY2);

                //find end point
                List<double> dist_list2 = new List<double>();
                for (int i = 0; i < polygon.Count; i++)
                {
                    dist_list2.Add(Math.Sqrt(Math.Pow(Convert.ToDouble(polygon[i].x) - tmpPxlX2, 2) + Math.Pow(Convert.ToDouble(polygon[i].y) - tmpPxlY2, 2)));
                }
                double m_dist2 = dist_list2.Min();
                int m_index2 = dist_list2.IndexOf(m_dist2);
                // Drops the end point and everything after it; 100 points with end index 60 keep
                // indices 0–59.
                polygon.RemoveRange(m_index2, polygon.Count - m_index2);
            }
            else // warning - sweepangle info is not exist or invalid. => close polygon. 
            {
                // Repeats the first point at the end so the merged path closes on itself.
                polygon.Add(polygon[0]);
            }

            // Merges points closer than dMergeDist into merged_polygon, the input for both path
            // generators.
            patheditor.MergePoints(polygon, out merged_polygon, dMergeDist);
        }

        /// <summary>
        /// Requires MergePolygonSample to have produced merged_polygon first.
        /// </summary>
        public void ReArrangePoints()
        {
            patheditor.RearrangePoints(merged_polygon, out rearranged_polygon);
        }

        /// <summary>
        /// Polar to Cartesian in drawing axes: centre (0,0), radius 10 and 90 degrees give about
        /// (0, 10).
        /// </summary>
        private void CalAnglePoint(double cx, double cy, double radius, double degree, out double px, out double py) // angle AbsoluteValue : -360 ~ 360
        {
            double tmpRadian = degree * Math.PI / 180;
            px = cx + radius * Math.Cos(tmpRadian);
            py = cy + radius * Math.Sin(tmpRadian);
        }
        #endregion

        #region Make Opencv Polygon
        /// <summary>
        /// Copies a MIL buffer into a three-channel Mat through a 96 dpi Bgr24 BitmapSource. The
        /// MIL buffer is freed at the end, so the caller must not use MILImage afterwards.
        /// </summary>
        public void ConvertMILToMat(MIL_ID MILImage, out Mat convMatImage)
        {
            int width = (int)MIL.MbufInquire(MILImage, MIL.M_SIZE_X, (IntPtr)MIL.M_NULL);
            int height = (int)MIL.MbufInquire(MILImage, MIL.M_SIZE_Y, (IntPtr)MIL.M_NULL);
            // Three bytes per pixel with no row padding, matching the buffer size allocated below.
            int stride = width * 3;

            byte[] imageBuffer = new byte[(width * height * 3)];
            MIL.MbufGetColor(MILImage, 135168L, MIL.M_ALL_BANDS, imageBuffer);
            
            BitmapSource imageSrc = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null, imageBuffer, stride);
            convMatImage = imageSrc.ToMat();

            // Ownership of the MIL buffer ends here.
            MIL.MbufFree(MILImage);
        }

        /// <summary>
        /// 입력된 이미지에서, Contour 들에 대한  배열을 출력. 
        /// 그중 Thresshold 밝기 기준 이상의 영역에 대해서, 가장 큰 것을 출력.
        /// </summary>
        /// <param name="oriImg"></param>
        /// <param name="threshold"></param>
        /// <param name="morpIterations"></param>
        /// <param name="morpMarkSize"></param>
        /// <returns></returns>
        public Point[][] FindMaxContour_old(Mat oriImg, double threshold, int morpIterations, int morpMarkSize)
        {
            // Finds the largest bright region, redraws it alone as a filled mask, erodes the mask,
            // then finds the contours of what remains.
            Mat grayImg = new Mat();
            Cv2.CvtColor(oriImg, grayImg, ColorConversionCodes.BGR2GRAY);

            Mat binImg = new Mat();
            // Pixels above the threshold become 200 and all others 0; contour finding treats any
            // non-zero pixel as foreground.
            Cv2.Threshold(grayImg, binImg, threshold, 200, ThresholdTypes.Binary);

            Point[][] contour;
            HierarchyIndex[] hierarchy;
            Cv2.FindContours(binImg, out contour, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            #region find max contour
            double maxArea = 0;
            // Ties keep the earliest contour; if every area is zero, index 0 is used.
            int maxIndex = 0;
            for (int i = 0; i < contour.Length; i++)
            {
                double area = Cv2.ContourArea(contour[i]);
                if (maxArea < area)
                {
                    maxArea = area;
                    maxIndex = i;
                }
            }
            #endregion

            #region erase noise
            Mat testImg = new Mat(oriImg.Rows, oriImg.Cols, MatType.CV_8UC1, Scalar.Black);
            // Thickness −1 fills the contour, so the eroded mask is a solid region with every
            // smaller region left out.
            Cv2.DrawContours(testImg, contour, maxIndex, Scalar.White, -1);

            Mat kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(morpMarkSize, morpMarkSize));
            // A centred square kernel pulls the edge in by about half its size per iteration; a
            // size of 5 with 3 iterations moves it about 6 pixels.
            Cv2.MorphologyEx(testImg, testImg, MorphTypes.Erode, kernel, iterations: morpIterations);
#endregion

            Cv2.FindContours(testImg, out contour, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
            return contour;
        }



        /// <summary>
        /// 입력된 이미지에서, Contour 들에 대한  배열을 출력. 
        /// 그중 Thresshold 밝기 기준 이상의 영역에 대해서, 가장 큰 것을 출력.
        /// </summary>
        /// <param name="oriImg"></param>
        /// <param name="threshold"></param>
        /// <param name="morpIterations"></param>
        /// <param name="morpMarkSize"></param>
        /// <returns></returns>
        public Point[][] FindMaxContour(Mat oriImg, double threshold, int morpIterations, int morpMarkSize)
        {
            // Same detection as FindMaxContour_old, then records the first remaining contour's
            // enclosing circle as the detected centre and radius in millimetres.
            Mat grayImg = new Mat();
            Cv2.CvtColor(oriImg, grayImg, ColorConversionCodes.BGR2GRAY);

            Mat binImg = new Mat();
            Cv2.Threshold(grayImg, binImg, threshold, 200, ThresholdTypes.Binary);

            Point[][] contour;
            HierarchyIndex[] hierarchy;
            Cv2.FindContours(binImg, out contour, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            #region find max contour
            double maxArea = 0;
            int maxIndex = 0;
            for (int i = 0; i < contour.Length; i++)
            {
                double area = Cv2.ContourArea(contour[i]);
                if (maxArea < area)
                {
                    maxArea = area;
                    maxIndex = i;
                }
            }
            #endregion

            #region erase noise
            Mat testImg = new Mat(oriImg.Rows, oriImg.Cols, MatType.CV_8UC1, Scalar.Black);
            Cv2.DrawContours(testImg, contour, maxIndex, Scalar.White, -1);

            Mat kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(morpMarkSize, morpMarkSize));
            Cv2.MorphologyEx(testImg, testImg, MorphTypes.Erode, kernel, iterations: morpIterations);
            #endregion


            Cv2.FindContours(testImg, out contour, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 여기에서 Radius & Center 정보  
            #region Find Diamter, Radius
            float radius;
            // Assumes erosion left at least one contour; the first one found is the one measured.
            Point[] firstPts = contour[0];
            Cv2.MinEnclosingCircle(firstPts, out Point2f center, out radius);
            ConvertDrawingObjectAxis(center.X, center.Y, out DetectedContourCenter);
            ConvertDrawingObjectAxis(radius, out fDetectedContourRadius);

            #endregion

            return contour;
        }


        public OpenCvSharp.Point2f CalculateCentroid(OpenCvSharp.Point[] contour)
        {
            // Area centroid from image moments (M10/M00, M01/M00). A zero-area contour has M00 =
            // 0, so the coordinates come out as NaN or infinity.
            Moments moments = Cv2.Moments(contour);
            return new OpenCvSharp.Point2f((float)(moments.M10 / moments.M00),
                                           (float)(moments.M01 / moments.M00));
        }

        /// <summary>
        /// Moves each point straight toward the centroid by shrinkBy pixels. With centroid
        /// (100,100), point (150,100) and shrinkBy 10, the norm is 50, the ratio 0.8, and the
        /// result (140,100).
        /// </summary>
        public OpenCvSharp.Point[][] ShrinkPixelContour(OpenCvSharp.Point[] contour, int shrinkBy)
        {
            List<OpenCvSharp.Point> shrinkedContour = new List<OpenCvSharp.Point>();
            OpenCvSharp.Point2f centroid = CalculateCentroid(contour);

            foreach (var pt in contour)
            {
                OpenCvSharp.Point2f pt32 = new OpenCvSharp.Point2f(pt.X, pt.Y);
                OpenCvSharp.Point2f direction = pt32 - centroid;
                // The one-row Mat exists only to get the Euclidean length of the direction vector
                // through Cv2.Norm.
                OpenCvSharp.Mat directionMat = new Mat(1, 2, MatType.CV_32FC1);
                directionMat.Set(0, 0, direction.X);
                directionMat.Set(0, 1, direction.Y);
                float norm = (float)Cv2.Norm(directionMat, NormTypes.L2);
                float ratio = (norm - shrinkBy) / norm;
                OpenCvSharp.Point2f shrinkedPoint = centroid + direction * ratio;
                // Casting to int truncates toward zero, so results lose their fractional part.
                shrinkedContour.Add(new OpenCvSharp.Point((int)shrinkedPoint.X, (int)shrinkedPoint.Y));
            }

            return new OpenCvSharp.Point[][] { shrinkedContour.ToArray() };
        }

        /// <summary>
        /// Shrinks each point by a table offset chosen by its angle around the centroid. Because
        /// pixel rows grow downward, the angle increases clockwise on screen.
        /// </summary>
        public OpenCvSharp.Point[][] ShrinkPixelContourCSV(OpenCvSharp.Point[] contour, double[] theta_list, double[] offset_list)
        {
            List<Point> shrinkedContour = new List<Point>();
            OpenCvSharp.Point2f centroid = CalculateCentroid(contour);
            // j is shared by all points, so the table search resumes where the previous point
            // stopped.
            int j = 0;

            foreach (var item in contour)
            {                
                Point2f pt = new Point2f(item.X, item.Y);
                OpenCvSharp.Point2f direction = pt - centroid;
                OpenCvSharp.Mat directionMat = new Mat(1, 2, MatType.CV_32FC1);
                directionMat.Set(0, 0, direction.X);
                directionMat.Set(0, 1, direction.Y);
                float pt_theta = 0;

                // Gives an angle in 0–2π by quadrant; direction (0,5) gives π/2, which is 90
                // degrees, and (−3,−3) gives π/4 + π, which is 225 degrees.
                if (direction.X > 0 && direction.Y >= 0) pt_theta = (float)Math.Atan2(direction.Y, direction.X);
                else if (direction.X <= 0 && direction.Y > 0) pt_theta = (float)(Math.Atan2(-direction.X, direction.Y) + Math.PI / 2);
                else if (direction.X <= 0 && direction.Y < 0) pt_theta = (float)(Math.Atan2(-direction.Y, -direction.X) + Math.PI);
                else pt_theta = (float)(Math.Atan2(direction.X, -direction.Y) + 3 * Math.PI / 2);

                pt_theta *= (180f / (float)Math.PI);
                // j only moves forward, so contour points must come in increasing angle and
                // theta_list must be sorted.
                while (j < theta_list.Length - 1)
                {
                    // Stops at the first entry that is strictly closer than the next one; with
                    // table angles 0, 0.01, 0.02, 0.03, 0.04 and a point at 0.026, j moves to 3.
                    if (Math.Abs(theta_list[j] - pt_theta) < Math.Abs(theta_list[j + 1] - pt_theta))
                    {
                        break;
                    }
                    j++;
                }

                float norm = (float)Cv2.Norm(directionMat, NormTypes.L2);
                // The offset is in pixels, because setOffsetTable already converted it from
                // millimetres.
                float ratio = (norm - (float)offset_list[j]) / norm;
                OpenCvSharp.Point2f shrinkedPoint = centroid + direction * ratio;
                shrinkedContour.Add(new Point((int)shrinkedPoint.X, (int)shrinkedPoint.Y));
            }
            return new Point[][] { shrinkedContour.ToArray() };
        }

        /// <summary>
        /// Shrinks each point by one of four pixel amounts, chosen by shrinkByFunc from the point's
        /// angle around the centroid.
        /// </summary>
        public OpenCvSharp.Point[][] ShrinkPixelContourQuad(OpenCvSharp.Point[] contour, int shrinkPixel1, int shrinkPixel2, int shrinkPixel3, int shrinkPixel4, Func<float, int, int, int, int, int> shrinkByFunc)
        {
            List<OpenCvSharp.Point> shrinkedContour = new List<OpenCvSharp.Point>();
            OpenCvSharp.Point2f centroid = CalculateCentroid(contour);

            foreach (var pt in contour)
            {
                OpenCvSharp.Point2f pt32 = new OpenCvSharp.Point2f(pt.X, pt.Y);
                OpenCvSharp.Point2f direction = pt32 - centroid;
                OpenCvSharp.Mat directionMat = new Mat(1, 2, MatType.CV_32FC1);
                directionMat.Set(0, 0, direction.X);
                directionMat.Set(0, 1, direction.Y);

                // The sign is flipped so that a point above the centroid on screen gets a positive
                // angle; straight left gives −180, never +180.
                float theta = -(float)(Math.Atan2(direction.Y, direction.X));

                float angle = theta * (180f / (float)Math.PI);

                int shrinkBy = shrinkByFunc(angle, shrinkPixel1, shrinkPixel2, shrinkPixel3, shrinkPixel4);

                float norm = (float)Cv2.Norm(directionMat, NormTypes.L2);
                float ratio = (norm - shrinkBy) / norm;
                OpenCvSharp.Point2f shrinkedPoint = centroid + direction * ratio;
                shrinkedContour.Add(new OpenCvSharp.Point((int)shrinkedPoint.X, (int)shrinkedPoint.Y));
            }

            return new OpenCvSharp.Point[][] { shrinkedContour.ToArray() };
        }

        /// <summary>
        /// Quadrants on screen: 0 to below 90 is up-right, 90 to below 180 is up-left, −180 to
        /// below −90 is down-left, and everything else, including −90 to 0, falls to shrinkPixel4.
        /// </summary>
        public int ShrinkByFunction(float angle, int shrinkPixel1, int shrinkPixel2, int shrinkPixel3, int shrinkPixel4)
        {
            if (angle >= 0 && angle < 90)
                return shrinkPixel1;
            else if (angle >= 90 && angle < 180)
                return shrinkPixel2;
            else if (angle >= -180 && angle < -90)
                return shrinkPixel3;
            else
                return shrinkPixel4;
        }

        // Super pixel w shrinking
        public OpenCvSharp.Point[][] FindMaxContour(Mat oriImg, double threshold, int shrinkPixel)
        {
            // Takes the largest external contour by area and shrinks it evenly. The detected
            // centre fields are not set here, and First throws if no contour is found.
            Mat grayImg = new Mat();
            Cv2.CvtColor(oriImg, grayImg, ColorConversionCodes.BGR2GRAY);

            Mat binImg = new Mat();
            Cv2.Threshold(grayImg, binImg, threshold, 200, ThresholdTypes.Binary);

            Point[][] contour;
            HierarchyIndex[] hierarchy;
            Cv2.FindContours(binImg, out contour, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            Point[] maxContour = contour.OrderByDescending(c => Cv2.ContourArea(c)).First();

            Point[][] shrinkContour = ShrinkPixelContour(maxContour, shrinkPixel);
            return shrinkContour;
        }

        /// <summary>
        /// Works on a downscaled copy: a scale of 2 halves the image. Contour points are multiplied
        /// back by scale, shrunk, and the enclosing circle is stored as the detected centre and
        /// radius in millimetres.
        /// </summary>
        public Point[][] ReSizeFindMaxContour(OpenCvSharp.Mat oriImg, double scale, double threshold, int shrinkPixel)
        {
            // Blur + Threshold
            Mat grayImg = new Mat();
            Cv2.CvtColor(oriImg, grayImg, ColorConversionCodes.BGR2GRAY);
            double adjustedScale = 1.0 / scale;

            Mat reSizedImg = new Mat();
            Cv2.Resize(grayImg, reSizedImg, new OpenCvSharp.Size(), adjustedScale, adjustedScale, InterpolationFlags.Linear);

            Mat blurImg = new Mat();
            Cv2.GaussianBlur(reSizedImg, blurImg, new OpenCvSharp.Size(9, 9), 0, 0, BorderTypes.Reflect101);

            // Debug images go under DATA_PATH\_vision\Test in a dated folder, named by time of
            // day.
            var path = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("DATA_PATH"),
                                              "_vision",
                                              "Test",
                                              $@"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}/{DateTime.Now.ToString("HHmmss")}_BlurImg.PNG");
            Cv2.ImWrite(path, blurImg);

            Mat smoothImg = new Mat();
            Cv2.BilateralFilter(blurImg, smoothImg, 9, 75, 75, BorderTypes.Reflect101);


            Mat binImg = new Mat();
            Cv2.Threshold(smoothImg, binImg, threshold, 200, ThresholdTypes.Binary);

            path = System.IO.Path.Combine(System.Configuration.ConfigurationManager.AppSettings.Get("DATA_PATH"),
                                              "_vision",
                                              "Test",
                                              $@"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}/{DateTime.Now.ToString("HHmmss")}_ThresImg.PNG");
            Cv2.ImWrite(path, binImg);

            Point[][] _contour;
            HierarchyIndex[] _hierarchy;
            Cv2.FindContours(binImg, out _contour, out _hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            Point[] maxContour = _contour.OrderByDescending(c => Cv2.ContourArea(c)).First();

            // Scales the contour array in place. Coordinates are truncated, so with scale 2 every
            // coordinate comes back even.
            for (Int32 i = 0; i < maxContour.Length; i++)
            {
                maxContour[i].X = (int)(maxContour[i].X * scale);
                maxContour[i].Y = (int)(maxContour[i].Y * scale);
            }

            Point[][] shrinkContour = ShrinkPixelContour(maxContour, shrinkPixel);

            Point[] firstPts = shrinkContour[0];
            Cv2.MinEnclosingCircle(firstPts, out Point2f center, out float radius);
            ConvertDrawingObjectAxis(center.X, center.Y, out DetectedContourCenter);
            ConvertDrawingObjectAxis(radius, out fDetectedContourRadius);

            return shrinkContour;
        }

        /// <summary>
        /// Keeps only a ring centred on the image. Radii are converted from millimetres to pixels
        /// with rounding; at 0.01 mm per pixel, 5 and 6 mm become 500 and 600 pixels.
        /// </summary>
        public OpenCvSharp.Mat MaskingImage(OpenCvSharp.Mat origImag, double dInnerCircleRadius, double dOuterCircleRadius)
        {
            OpenCvSharp.Mat imgMasked = new OpenCvSharp.Mat();
            Mat mask = new Mat(origImag.Size(), MatType.CV_8UC1, Scalar.All(0));

            int tmpOuterCircleRadius = Convert.ToInt32(dOuterCircleRadius / PixelResolution);
            int tmpInnerCircleRadius = Convert.ToInt32(dInnerCircleRadius / PixelResolution);

            Cv2.Circle(mask, new OpenCvSharp.Point(origImag.Width / 2, origImag.Height / 2), tmpOuterCircleRadius, Scalar.All(255), -1, LineTypes.Link8);
            Cv2.Circle(mask, new OpenCvSharp.Point(origImag.Width / 2, origImag.Height / 2), tmpInnerCircleRadius, Scalar.All(0), -1, LineTypes.Link8);
            // Pixels where the mask is 0, inside the inner circle or outside the outer one, become
            // 0 in the result.
            Cv2.BitwiseAnd(origImag, origImag, imgMasked, mask);
            return imgMasked;
        }

        #endregion

        #region RCC
        public int ReplaceRCCObject(List<IDrawObject> sourcelist, List<IDrawObject> targetlist)
        {
			if (sourcelist == null || targetlist == null)
				return -1;

			// The group holds targetlist's objects themselves; copies are made only when the group
			// is cloned for each replacement.
			Group srcGroup = new Group();
            List<IDrawObject> subObjs = new List<IDrawObject>();
            int idxStart = 0;
            int idxEnd = targetlist.Count;

			// idxEnd equals the list count, so the bound check never ends the loop early and every
			// target object goes into the group.
			for (int i = idxStart; i < targetlist.Count; i++)
            {
                if (!(i < idxStart + idxEnd))
                {
                    break;
                }

                subObjs.Add(targetlist[i]);
            }

            srcGroup.SubObjects = subObjs;

			for (int i = 0; i < sourcelist.Count; i++)
            {
                IDrawObject ob = sourcelist[i];

				// Enabled RCC arcs are replaced by a clone of the generated group. All other
				// objects are translated by the offset between the detected centre and the base
				// arc centre; a group is moved first and its RCC arc replaced after, so the
				// generated path is not moved.
				if (!(ob is Group) && CheckReplaceRCCObject(srcGroup, ob))
                {
                    ReplaceArcToRCCObjectGroup(srcGroup, sourcelist, i);
                }
                else
                {
					// Translation from the base arc centre to the detected centre; base (10, 5)
					// and detected (10.2, 4.9) give (0.2, −0.1).
					UnitPoint gap = DetectedContourCenter - m_OriginArc.Center;
					IDrawObject newObj = ob.Clone();
				    newObj.Move(gap);
                    CheckReplaceRCCObject(srcGroup, newObj);
                    // sourcelist is updated in place. The method returns 0, and −1 only when
                    // either list is null.
                    sourcelist[i] = newObj;
				}
       
            }
            return 0;
        }
		/// <summary>
		/// Moves then rotates a clone of every object. Rotation comes second, around inji_center,
		/// so it acts on the already moved object.
		/// </summary>
		public int ReplaceObject(List<IDrawObject> sourcelist, double offset_X, double offset_Y, double offset_t, UnitPoint inji_center)
		{
            if (sourcelist == null)
                return -1;

			// Converts radians to degrees for Rotate; π/2 becomes 90.
			offset_t *= 180 / Math.PI;

			for (int i = 0; i < sourcelist.Count; i++)
			{
				IDrawObject ob = sourcelist[i];

				// The Y offset is negated, turning a pixel-style downward-positive offset into
				// drawing Y, which grows upward.
				UnitPoint offset = new UnitPoint(offset_X, -offset_Y);
				IDrawObject newObj = ob.Clone();

				newObj.Move(offset); // translation
				newObj.Rotate((float)offset_t, inji_center); // rotation

				sourcelist[i] = newObj;
			}

			return 0;
		}
		private static bool CheckReplaceRCCObject(Group SrcGroup, IDrawObject obj)
        {
            // Only enabled Arc objects flagged as RCC arcs report true; disabled objects are never
            // replaced.
            if (obj.Enabled)
            {
                if (obj is Arc)
                {
                    if (((Arc)obj).RCCArc)
                        return true;
                }
                else if (obj is Group)
                {
                    // Groups are searched for an RCC arc and only the first one found is replaced.
                    // The group itself is reported as not replaceable.
                    CheckRCCGroupObject(SrcGroup, (Group)obj);
                    return false;
                }
                else
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Searches one group level; a nested group is searched through CheckReplaceRCCObject,
        /// which recurses into it.
        /// </summary>
        private static void CheckRCCGroupObject(Group SrcGroup, Group Targetobj)
        {
            for (int i = 0; i < Targetobj.SubObjects.Count; i++)
            {
                IDrawObject ob = Targetobj.SubObjects[i];

                if (CheckReplaceRCCObject(SrcGroup, ob))
                {
                    ReplaceArcToRCCObjectGroup(SrcGroup, Targetobj.SubObjects, i);
                    return;
                }
            }
        }
        /// <summary>
        /// Puts a clone of the generated group at the arc's position, keeping the arc's No, and
        /// gives the arc's scanner parameter number and ID to the group's direct children.
        /// </summary>
        private static void ReplaceArcToRCCObjectGroup(Group SrcGroup, List<IDrawObject> parentlist, int index)
        {
            if (parentlist.Count == 0 || parentlist.Count < index)
                return;

            Arc oldObj = (Arc)parentlist[index];
            int ScannerParamNo = oldObj.ScannerParamNo;
            int ScannerParamID = oldObj.ScannerParamID;
            int oldObjNo = oldObj.No;

            // Each replacement gets its own clone, so changes to one replacement do not reach
            // others.
            parentlist[index] = SrcGroup.Clone();
            parentlist[index].No = oldObjNo;

            foreach (IDrawObject sobj in ((Group)parentlist[index]).SubObjects)
            {
                if (sobj is Line)
                    ((Line)sobj).ScannerParamNo = ScannerParamNo;
                else if (sobj is Arc)
                    ((Arc)sobj).ScannerParamNo = ScannerParamNo;

                // The ID is set on every child, but the parameter number only on Line and Arc
                // children.
                sobj.ScannerParamID = ScannerParamID;
            }
        }

        /// <summary>
        /// Turns ramping on only when a ramp distance is set, both ramps fit inside the arc, and
        /// wobble and snowman are both off. The parameters come from the shared ScannerParams list,
        /// indexed by the arc's ScannerParamNo.
        /// </summary>
        public void SetBaseArc(Arc arc)
        {
            m_OriginArc = arc;

            bArcHasRamping = false;

            ScannerParam param = ScannerCanvasUserCtrl.ScannerParams[m_OriginArc.ScannerParamNo];

            // The radius is measured from the arc centre to its start point PF1.
            double radius = Math.Sqrt(((m_OriginArc.CenterPointF.X - m_OriginArc.PF1.X) * (m_OriginArc.CenterPointF.X - m_OriginArc.PF1.X)) +
                                             ((m_OriginArc.CenterPointF.Y - m_OriginArc.PF1.Y) * (m_OriginArc.CenterPointF.Y - m_OriginArc.PF1.Y)));


            // Arc 증분 간격
            double dArcIntervalMM = param.ArcRampingInterval;

            // Hatching, SnowMan 등을 plan되 않기 때문에 스캔 파라미터에 대해서 비허용 처리를 해준다.
            if ((param.RampingStartDist > 0 || param.RampingEndDist > 0)
                    && param.RampingStartDist + param.RampingEndDist < radius * Math.Abs(m_OriginArc.SweepAngle) * Math.PI / 180.0
                    && param.WobbelEnable == false && param.SnowManEnable == false)
            {
                bArcHasRamping = true;

                // The interval counts are truncated; a 5 mm ramp with 0.8 mm intervals gives 6.
                m_RampingStartInfo.m_Count = (int)(param.RampingStartDist / dArcIntervalMM);
                m_RampingEndInfo.m_Count = (int)(param.RampingEndDist / dArcIntervalMM);

                m_RampingStartInfo.length = param.RampingStartDist;
                m_RampingEndInfo.length = param.RampingEndDist;

                // The stored power percentage is divided by 100, so 40 becomes 0.4; the split
                // later clamps each ratio to the range 0–1.
                m_RampingStartInfo.PowerRatioCh1 = ((float)param.RampingStartPower / 100.0f) <= 100.0f ? ((float)param.RampingStartPower / 100.0f) : 100.0f;
                m_RampingStartInfo.PowerRatioCh2 = m_RampingStartInfo.PowerRatioCh1;
                m_RampingStartInfo.Intervallength = dArcIntervalMM;

                m_RampingEndInfo.PowerRatioCh1 = ((float)param.RampingEndPower / 100.0f) <= 100.0f ? ((float)param.RampingEndPower / 100.0f) : 100.0f;
                m_RampingEndInfo.PowerRatioCh2 = m_RampingEndInfo.PowerRatioCh1;
                m_RampingEndInfo.Intervallength = dArcIntervalMM;

                // A second length test against the arc's own Length can switch ramping back off.
                if(m_OriginArc.Length < param.RampingStartDist + param.RampingEndDist)
                    bArcHasRamping = false;
            }
        }
        #region detect Hole center point
        /// <summary>
        /// Scans inward along the middle row from the right edge and from the left edge, and down
        /// the middle column from the top. Each scan stops at the first place where the 3 × 2 pixel
        /// block on the centre side is brighter, on average, than the block on the edge side by
        /// more than diff_Threshold.
        /// </summary>
        public void FindCenterPoint(Mat srcImg, double diff_Threshold, out Point center_point)
        {
            Mat img = new Mat();
            Cv2.CvtColor(srcImg, img, ColorConversionCodes.BGR2GRAY);

            int image_height = img.Height;
            int image_width = img.Width;

            
            int left_point_x = image_width - 3, left_point_y = image_height / 2;
            Point left_point = new Point(0, 0);
            while (left_point_x > image_width / 2)
            {
                left_point_x--;
                double left_pixel = Convert.ToDouble(img.At<byte>(left_point_y, left_point_x + 1) + img.At<byte>(left_point_y, left_point_x + 2));
                left_pixel += Convert.ToDouble(img.At<byte>(left_point_y - 1, left_point_x + 1) + img.At<byte>(left_point_y - 1, left_point_x + 2));
                left_pixel += Convert.ToDouble(img.At<byte>(left_point_y + 1, left_point_x + 1) + img.At<byte>(left_point_y + 1, left_point_x + 2));
                double right_pixel = Convert.ToDouble(img.At<byte>(left_point_y, left_point_x - 2) + img.At<byte>(left_point_y, left_point_x - 1));
                right_pixel += Convert.ToDouble(img.At<byte>(left_point_y - 1, left_point_x - 2) + img.At<byte>(left_point_y - 1, left_point_x - 1));
                right_pixel += Convert.ToDouble(img.At<byte>(left_point_y + 1, left_point_x - 2) + img.At<byte>(left_point_y + 1, left_point_x - 1));
                // The two sums hold six pixels each, so dividing by 6 compares mean brightness;
                // outer 50 and inner 90 give 40, which passes a threshold of 30.
                if ((right_pixel - left_pixel) / 6 > diff_Threshold)
                {
                    left_point = new Point(left_point_x, left_point_y);
                    break;
                }
            }

            int right_point_x = 2, right_point_y = image_height / 2;
            Point right_point = new Point(0, 0);
            while (right_point_x < image_width / 2)
            {
                right_point_x++;
                double left_pixel = Convert.ToDouble(img.At<byte>(right_point_y, right_point_x - 1) + img.At<byte>(right_point_y, right_point_x - 2));
                left_pixel += Convert.ToDouble(img.At<byte>(right_point_y + 1, right_point_x - 1) + img.At<byte>(right_point_y + 1, right_point_x - 2));
                left_pixel += Convert.ToDouble(img.At<byte>(right_point_y - 1, right_point_x - 1) + img.At<byte>(right_point_y - 1, right_point_x - 2));
                double right_pixel = Convert.ToDouble(img.At<byte>(right_point_y, right_point_x + 2) + img.At<byte>(right_point_y, right_point_x + 1));
                right_pixel += Convert.ToDouble(img.At<byte>(right_point_y + 1, right_point_x + 2) + img.At<byte>(right_point_y + 1, right_point_x + 1));
                right_pixel += Convert.ToDouble(img.At<byte>(right_point_y - 1, right_point_x + 2) + img.At<byte>(right_point_y - 1, right_point_x + 1));
                if ((right_pixel - left_pixel) / 6 > diff_Threshold)
                {
                    right_point = new Point(right_point_x, right_point_y);
                    break;
                }
            }

            int top_point_x = image_width / 2, top_point_y = 2;
            Point top_point = new Point(0, 0);
            while (top_point_y < image_height / 2)
            {
                top_point_y++;
                double left_pixel = Convert.ToDouble(img.At<byte>(top_point_y - 1, top_point_x) + img.At<byte>(top_point_y - 2, top_point_x));
                left_pixel += Convert.ToDouble(img.At<byte>(top_point_y - 1, top_point_x + 1)+ img.At<byte>(top_point_y - 2, top_point_x + 1));
                left_pixel += Convert.ToDouble(img.At<byte>(top_point_y - 1, top_point_x - 1) + img.At<byte>(top_point_y - 2, top_point_x - 1));
                double right_pixel = Convert.ToDouble(img.At<byte>(top_point_y + 1, top_point_x) + img.At<byte>(top_point_y + 2, top_point_x));
                right_pixel += Convert.ToDouble(img.At<byte>(top_point_y + 1, top_point_x + 1) + img.At<byte>(top_point_y + 2, top_point_x + 1));
                right_pixel += Convert.ToDouble(img.At<byte>(top_point_y + 1, top_point_x - 1) + img.At<byte>(top_point_y + 2, top_point_x - 1));
                if ((right_pixel - left_pixel) / 6 > diff_Threshold)
                {
                    top_point = new Point(top_point_x, top_point_y);
                    break;
                }
            }

            // A scan that finds no edge leaves its point at (0,0). The right-edge scan goes in as
            // the first argument.
            center_point = find_circle_center_3Point(right_point, left_point, top_point);
        }

        /// <summary>
        /// The first line is read and discarded; every following line gives an angle and an offset,
        /// separated by a comma. Entries left unfilled stay 0, and more than 36000 data lines
        /// overrun the arrays.
        /// </summary>
        public void setOffsetTable(string csv_path, double LensMagnification, double CameraPixelSize)
        {
            StreamReader file = new StreamReader(csv_path);
            string[] splitted_line = file.ReadLine().Split('\t');

            int i = 0;
            theta_list = new double[36000];
            offset_list = new double[36000];
            while (!file.EndOfStream)
            {
                string line = file.ReadLine();
                string[] data = line.Split(',');
                theta_list[i] = double.Parse(data[0]);
                // Example: 0.05 × 2 / 5 × 1000 gives an offset of 20 pixels.
                offset_list[i] = double.Parse(data[1]) * LensMagnification / CameraPixelSize * 1000; // [mm] -> [pixel]
                i++;
            }
        }

        /// <summary>
        /// Takes X from the midpoint of the first two points, which assumes they lie on one row,
        /// and Y from the perpendicular bisector of the second and third points. (10,50), (90,50),
        /// (50,10) give slope 1, perpendicular −1 and centre (50,50).
        /// </summary>
        private Point find_circle_center_3Point(Point left, Point right, Point top)
        {
            Point result = new Point(0, 0);
            Point leftHalf = (left + right) * 0.5;
            Point topHalf = (right + top) * 0.5;
            // A vertical chord between the second and third points returns (0,0) instead of
            // dividing by zero.
            if (top.X - right.X == 0)
                return result;

            double slope = Convert.ToDouble(top.Y - right.Y) / Convert.ToDouble(top.X - right.X);
            double perpSlope;
            if (slope != 0)
                perpSlope = -1/slope;
            else
                perpSlope = leftHalf.Y;
            double centerX = leftHalf.X;
            double centerY = perpSlope * centerX + (topHalf.Y - (perpSlope * topHalf.X));

            result = new OpenCvSharp.Point(centerX, centerY);
            return result;
        }

        /// <summary>
        /// Finds the centre again, then casts rays outward from it and records the first
        /// inner-to-outer brightness drop along each ray. Returns false with an empty contour, or
        /// with a shrunk contour when the shape looks wrong, and true with a shrunk contour on
        /// success.
        /// </summary>
        public bool FindEdge(Mat srcImg, double radius, double margin, int divide, double diff_Threshold,
                              int centerX, int centerY, int shrinkPixel1, int shrinkPixel2, int shrinkPixel3, int shrinkPixel4,
                              double DetectPointPercent, out OpenCvSharp.Point[][] points_list)
        {
            // Zero values would make the ray search meaningless, so the method returns a single
            // empty contour and false.
            if (radius == 0 || margin == 0 || divide == 0 || diff_Threshold == 0)
            {
                points_list = new OpenCvSharp.Point[1][];
                points_list[0] = new OpenCvSharp.Point[0];
                Log.E($@"Check the Input Parameters", "FindEdge");
                return false;
            }
            Mat img = new Mat();
            Cv2.CvtColor(srcImg, img, ColorConversionCodes.BGR2GRAY);
            int image_height = img.Height;
            int image_width = img.Width;
            Point center_point = new Point(0, 0);

            // renew center_point
            int left_point_x = image_width - 10, left_point_y = image_height / 2;
            // Scan lines start 10 pixels in from the image edges, so the ±2 pixel sample blocks
            // stay inside the image.
            Point left_point = new Point(0, 0);
            int right_point_x = 10, right_point_y = image_height / 2;
            Point right_point = new Point(0, 0);
            int top_point_x = image_width / 2, top_point_y = 10;
            Point top_point = new Point(0, 0);
            // Re-detects the centre from three edge hits. If the result is more than 1.5 × margin
            // away from the given centre, the next pass scans along other rows and columns. Passes
            // 0 to 3 set new scan lines; a failed pass 4 returns false.
            for (int i = 0; i <= 5; i++)
            {
                // Same edge scans as FindCenterPoint; when a pass fails, the next pass moves all
                // three scan lines to new rows and columns.
                while (left_point_x > image_width / 2)
                {
                    left_point_x--;
                    double left_pixel = Convert.ToDouble(img.At<byte>(left_point_y, left_point_x + 1) + img.At<byte>(left_point_y, left_point_x + 2));
                    left_pixel += Convert.ToDouble(img.At<byte>(left_point_y - 1, left_point_x + 1) + img.At<byte>(left_point_y - 1, left_point_x + 2));
                    left_pixel += Convert.ToDouble(img.At<byte>(left_point_y + 1, left_point_x + 1) + img.At<byte>(left_point_y + 1, left_point_x + 2));
                    double right_pixel = Convert.ToDouble(img.At<byte>(left_point_y, left_point_x - 2) + img.At<byte>(left_point_y, left_point_x - 1));
                    right_pixel += Convert.ToDouble(img.At<byte>(left_point_y - 1, left_point_x - 2) + img.At<byte>(left_point_y - 1, left_point_x - 1));
                    right_pixel += Convert.ToDouble(img.At<byte>(left_point_y + 1, left_point_x - 2) + img.At<byte>(left_point_y + 1, left_point_x - 1));
                    if ((right_pixel - left_pixel) / 6 > diff_Threshold)
                    {
                        left_point = new Point(left_point_x, left_point_y);
                        break;
                    }
                }

                while (right_point_x < image_width / 2)
                {
                    right_point_x++;
                    double left_pixel = Convert.ToDouble(img.At<byte>(right_point_y, right_point_x - 1) + img.At<byte>(right_point_y, right_point_x - 2));
                    left_pixel += Convert.ToDouble(img.At<byte>(right_point_y + 1, right_point_x - 1) + img.At<byte>(right_point_y + 1, right_point_x - 2));
                    left_pixel += Convert.ToDouble(img.At<byte>(right_point_y - 1, right_point_x - 1) + img.At<byte>(right_point_y - 1, right_point_x - 2));
                    double right_pixel = Convert.ToDouble(img.At<byte>(right_point_y, right_point_x + 2) + img.At<byte>(right_point_y, right_point_x + 1));
                    right_pixel += Convert.ToDouble(img.At<byte>(right_point_y + 1, right_point_x + 2) + img.At<byte>(right_point_y + 1, right_point_x + 1));
                    right_pixel += Convert.ToDouble(img.At<byte>(right_point_y - 1, right_point_x + 2) + img.At<byte>(right_point_y - 1, right_point_x + 1));
                    if ((right_pixel - left_pixel) / 6 > diff_Threshold)
                    {
                        right_point = new Point(right_point_x, right_point_y);
                        break;
                    }
                }

                while (top_point_y < image_height / 2)
                {
                    top_point_y++;
                    double left_pixel = Convert.ToDouble(img.At<byte>(top_point_y - 1, top_point_x) + img.At<byte>(top_point_y - 2, top_point_x));
                    left_pixel += Convert.ToDouble(img.At<byte>(top_point_y - 1, top_point_x + 1) + img.At<byte>(top_point_y - 2, top_point_x + 1));
                    left_pixel += Convert.ToDouble(img.At<byte>(top_point_y - 1, top_point_x - 1) + img.At<byte>(top_point_y - 2, top_point_x - 1));
                    double right_pixel = Convert.ToDouble(img.At<byte>(top_point_y + 1, top_point_x) + img.At<byte>(top_point_y + 2, top_point_x));
                    right_pixel += Convert.ToDouble(img.At<byte>(top_point_y + 1, top_point_x + 1) + img.At<byte>(top_point_y + 2, top_point_x + 1));
                    right_pixel += Convert.ToDouble(img.At<byte>(top_point_y + 1, top_point_x - 1) + img.At<byte>(top_point_y + 2, top_point_x - 1));
                    if ((right_pixel - left_pixel) / 6 > diff_Threshold)
                    {
                        top_point = new Point(top_point_x, top_point_y);
                        break;
                    }
                }

                // The argument order here (left, right, top) differs from FindCenterPoint's call.
                center_point = find_circle_center_3Point(left_point, right_point, top_point);
                // The centre is accepted when both axes are within 1.5 × margin of the expected
                // centre; a margin of 20 allows under 30 pixels.
                if (Math.Abs(center_point.X - centerX) < margin * 1.5 && Math.Abs(center_point.Y - centerY) < margin * 1.5)
                {
                    break;
                }
                else
                {
                    if (i == 0)
                    {
                        left_point_x = image_width - 10;
                        left_point_y = 2 * image_height / 3;
                        right_point_x = 10;
                        right_point_y = 2 * image_height / 3;
                        top_point_x = 2 * image_width / 3;
                        top_point_y = 10;
                    }
                    else if (i == 1)
                    {
                        left_point_x = image_width - 10;
                        left_point_y = image_height / 3;
                        right_point_x = 10;
                        right_point_y = image_height / 3;
                        top_point_x = image_width / 3;
                        top_point_y = 10;
                    }
                    else if (i == 2)
                    {
                        left_point_x = image_width - 10;
                        left_point_y = 2 * image_height / 5;
                        right_point_x = 10;
                        right_point_y = 2 * image_height / 5;
                        top_point_x = 2 * image_width / 5;
                        top_point_y = 10;
                    }
                    else if (i == 3)
                    {
                        left_point_x = image_width - 10;
                        left_point_y = 3 * image_height / 5;
                        right_point_x = 10;
                        right_point_y = 3 * image_height / 5;
                        top_point_x = 3 * image_width / 5;
                        top_point_y = 10;
                    }
                    else
                    {
                        points_list = new OpenCvSharp.Point[1][];
                        points_list[0] = new OpenCvSharp.Point[0];
                        Log.E($@"Failed to find a center", "FindEdge");
                        return false;
                    }
                }
            }

            // The centre must be at least radius + margin from every border, so every ray stays
            // inside the image; a 1000-pixel image with radius 300 and margin 20 allows centre X
            // in 320–680.
            if (radius + margin > center_point.X || radius +margin > center_point.Y || img.Width - (radius+margin) < center_point.X || img.Height - (radius + margin) < center_point.Y)
            {
                points_list = new OpenCvSharp.Point[1][];
                points_list[0] = new OpenCvSharp.Point[0];
                Log.E($@"Center Point is outside the radius + margin area.", "FindEdge");
                return false;
            }
            List<OpenCvSharp.Point> point_list = new List<Point>();
            List<double> max_index = new List<double>();

            // Find max_diff_index for each angle
            for (int ss = 0; ss < divide; ss++)
            {
                // Rays are evenly spaced; with divide 360 they are 1 degree apart.
                double theta_p = Convert.ToDouble(ss) * 360 / divide;
                double i = radius + margin;
                double[] thetaToCompare = new double[3];
                thetaToCompare[0] = theta_p * Math.PI / 180;
                // Two side rays at ± one third of the spacing are sampled too, so each test
                // averages three directions.
                thetaToCompare[1] = (theta_p - (360 / Convert.ToDouble(divide * 3))) * Math.PI / 180;
                thetaToCompare[2] = (theta_p + (360 / Convert.ToDouble(divide * 3))) * Math.PI / 180;

                // Walks inward one pixel at a time from radius + margin. At each step it compares
                // two samples just inside against two just outside on each of the three rays.
                while (i > 0)
                {
                    double point_x = center_point.X + i * Math.Cos(thetaToCompare[0]);
                    double point_y = center_point.Y + i * Math.Sin(thetaToCompare[0]);
                    double left_pixel = 0, right_pixel = 0;
                    foreach (double thetaRange in thetaToCompare)
                    {
                        int right_y1 = Convert.ToInt32(center_point.Y + (i + 1) * Math.Sin(thetaRange));
                        int right_y2 = Convert.ToInt32(center_point.Y + (i + 2) * Math.Sin(thetaRange));
                        int right_x1 = Convert.ToInt32(center_point.X + (i + 1) * Math.Cos(thetaRange));
                        int right_x2 = Convert.ToInt32(center_point.X + (i + 2) * Math.Cos(thetaRange));
                        right_pixel += Convert.ToDouble(img.At<byte>(right_y1, right_x1))
                                       + Convert.ToDouble(img.At<byte>(right_y2, right_x2));
                    }
                    foreach (double thetaRange in thetaToCompare)
                    {
                        int left_y1 = Convert.ToInt32(center_point.Y + (i - 1) * Math.Sin(thetaRange));
                        int left_y2 = Convert.ToInt32(center_point.Y + (i - 2) * Math.Sin(thetaRange));
                        int left_x1 = Convert.ToInt32(center_point.X + (i - 1) * Math.Cos(thetaRange));
                        int left_x2 = Convert.ToInt32(center_point.X + (i - 2) * Math.Cos(thetaRange));
                        left_pixel += Convert.ToDouble(img.At<byte>(left_y1, left_x1))
                                                   + Convert.ToDouble(img.At<byte>(left_y2, left_x2));
                    }
                    // The inside must be brighter than the outside by more than the threshold on
                    // average over 6 samples. The hit is recorded on the central ray, together
                    // with its radius.
                    if ((left_pixel - right_pixel) / 6 > diff_Threshold)
                    {
                        Point pt = new OpenCvSharp.Point(point_x, point_y);
                        point_list.Add(pt);
                        max_index.Add(i);
                        break;
                    }
                    i--;
                    // Reaching the inner limit restarts the walk at a ray turned by a tenth of the
                    // spacing. Once the turn reaches the next ray's angle, this ray is given up
                    // with no point.
                    if (i == radius - margin)
                    {
                        i = radius + margin;
                        theta_p += 360 / Convert.ToDouble(divide * 10);
                        thetaToCompare[0] = theta_p * Math.PI / 180;
                        thetaToCompare[1] = (theta_p - (360 / (divide * 3))) * Math.PI / 180;
                        thetaToCompare[2] = (theta_p + (360 / (divide * 3))) * Math.PI / 180;
                        if (theta_p >= Convert.ToDouble(ss + 1) * 360 / Convert.ToDouble(divide)) { break; }
                    }
                }
            }

            // Percentage of rays that found an edge; 340 of 360 gives 94.4, which must be strictly
            // greater than DetectPointPercent.
            double detectPointPercent = (double)point_list.Count / (double)divide * 100;
            if (detectPointPercent <= DetectPointPercent)
            {
                points_list = new OpenCvSharp.Point[1][];
                points_list[0] = new OpenCvSharp.Point[0];
                Log.E($@"Detected Points Percentage is {detectPointPercent}", "FindEdge");
                return false;
            }
            Log.I($@"Detection Points Percentage is {detectPointPercent}", "FindEdge");

            // A radius spread above the whole-contour limit returns false but still outputs a
            // shrunk contour, so callers can show what was found.
            double diffMaxMin = max_index.Max() - max_index.Min();
            if (diffMaxMin > eInterlockMaxMinDiff)
            {
                Log.E($"Invalid Shape (max difference : {diffMaxMin})", "FindEdge");
                int j = 0;
                points_list = new OpenCvSharp.Point[1][];
                points_list[0] = new OpenCvSharp.Point[point_list.Count];
                foreach (OpenCvSharp.Point item in point_list)
                    points_list[0][j++] = item;
                // points_list holds a single contour here, so ordering by area simply selects it.
                OpenCvSharp.Point[] maxContour = points_list.OrderByDescending(c => Cv2.ContourArea(c)).First();
                if (is_manual)
                    points_list = ShrinkPixelContourQuad(maxContour, 
                                                        shrinkPixel1, shrinkPixel2, 
                                                        shrinkPixel3, shrinkPixel4, 
                                                        ShrinkByFunction);
                else
                    points_list = ShrinkPixelContourCSV(maxContour, theta_list, offset_list);

                return false;
            }

            // Divide the current max_index list by
            // n_interval number.
            int n_interval = max_index.Count / 12;

            for (int i = 0; i < max_index.Count - n_interval; i++)
            {
                double max_val = 0;
                double min_val = double.MaxValue;
                for (int k = 0; k < n_interval; k++)
                {
                    if (max_index[i+k] > max_val)
                    {
                        max_val = max_index[i+k];
                    }

                    if (max_index[i+k] < min_val)
                    {
                        min_val = max_index[i+k];
                    }
                }

                if (max_val - min_val > eInterlockMaxMinDiff_local)
                {
                    Log.E($"Invalid Shape.(max difference : {diffMaxMin})", "FindEdge");
                    int j = 0;
                    points_list = new OpenCvSharp.Point[1][];
                    points_list[0] = new OpenCvSharp.Point[point_list.Count];
                    foreach (OpenCvSharp.Point item in point_list)
                        points_list[0][j++] = item;
                    OpenCvSharp.Point[] maxContour = points_list.OrderByDescending(c => Cv2.ContourArea(c)).First();
                    if (is_manual)
                        points_list = ShrinkPixelContourQuad(maxContour,
                                                             shrinkPixel1, shrinkPixel2,
                                                             shrinkPixel3, shrinkPixel4,
                                                             ShrinkByFunction);
                    else
                        points_list = ShrinkPixelContourCSV(maxContour, theta_list, offset_list);

                    return false;
                }
            }

            // Success path: builds the single contour, shrinks it by the selected method, then
            // records the centre.
            int i_ = 0;
            points_list = new OpenCvSharp.Point[1][];
            points_list[0] = new OpenCvSharp.Point[point_list.Count];
            foreach (OpenCvSharp.Point item in point_list)
                points_list[0][i_++] = item;

            OpenCvSharp.Point[] shrinkContour = points_list.OrderByDescending(c => Cv2.ContourArea(c)).First();
            if (is_manual)
                points_list = ShrinkPixelContourQuad(shrinkContour, 
                                                     shrinkPixel1, shrinkPixel2,
                                                     shrinkPixel3, shrinkPixel4, 
                                                     ShrinkByFunction);
            else
                points_list = ShrinkPixelContourCSV(shrinkContour, theta_list, offset_list);

            // The pixel centre is set only on success; the millimetre radius is the radius
            // argument, scaled, not a measured value.
            DetectedContourCenterPixel.X = Convert.ToDouble(center_point.X);
            DetectedContourCenterPixel.Y = Convert.ToDouble(center_point.Y);
            ConvertDrawingObjectAxis(center_point.X, center_point.Y, out DetectedContourCenter);
            ConvertDrawingObjectAxis((float)radius, out fDetectedContourRadius);
            return true;
        }
        /// <summary>
        /// ROI 영역에 대한 Pixel 좌표와 결과링의 Radius에 대해 기준 좌표의 Offset 대비 얼마나 벗어났는지 pixel 단위로 출력해줍니다.
        /// </summary>
        /// <param name="imageColor"></param>
        /// <param name="X">Find Center 값</param>
        /// <param name="Y">Find Center 값</param>
        /// <param name="T">0</param>
        /// <returns>
        /// x_offset : Offset 대비 X방향으로 얼마나 벗어났는지 (pixel)
        /// y_offset : Offset 대비 Y방향으로 얼마나 벗어났는지 (pixel)
        /// theta_offset : Offset 대비 몇도 틀어졌는지 (radian)
        /// theta : 몇도 탈구됐는지 (radian)
        /// f_X : 결과링의 X방향로 얼마나 벗어 났는지 (pixel)
        /// f_Y : 결과링의 Y방향로 얼마나 벗어 났는지 (pixel)
        /// </returns>
        public (int x_offset, int y_offset, double theta_offset, double theta, int f_X, int f_Y, int, (int, double)) FindOffset(Mat imageColor,double threshold, int X, int Y, double T, out OpenCvSharp.Point[][] out_contours, string SelectedOption)
        {
            // A (0,0) reference counts as missing, and every tuple field comes back as −1.
            if (X == 0 && Y == 0)
            {
                Log.E($"No Reference Information", "FindOffset");
                out_contours = new OpenCvSharp.Point[1][];
                out_contours[0] = new OpenCvSharp.Point[0];
                return (-1, -1, -1, -1, -1, -1, -1, (-1, -1));
            }
            // Works on a quarter-size gray image. The two largest qualifying regions give outer
            // and inner centroids, which are scaled ×4 back to full resolution.
            if (SelectedOption == "Vallerix")
            {
                Mat image = new Mat();
                Cv2.CvtColor(imageColor, image, ColorConversionCodes.BGR2GRAY);
                int width = image.Width / 4;
                int height = image.Height / 4;
                Mat resized = new Mat();
                Cv2.Resize(image, resized, new Size(width, height), 0, 0, InterpolationFlags.Linear);
                Mat binary = new Mat();
                Cv2.Threshold(resized, binary, threshold, 200, ThresholdTypes.Binary);
                Mat check = new Mat();
                Cv2.FindContours(binary, out Point[][] contours, out HierarchyIndex[] hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                // Thresholding at 1 marks every non-black pixel. The bounding box of the first
                // contour found marks the image content area, and regions near it are then
                // ignored.
                Cv2.Threshold(resized, check, 1, 200, ThresholdTypes.Binary);
                Cv2.FindContours(check, out Point[][] check_contours, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                Rect check_rect = Cv2.BoundingRect(check_contours[0]);
                Point p0 = check_rect.TopLeft;
                Point p1 = check_rect.BottomRight;
                List<(double area, int index)> areas = new List<(double, int)>();
                //Now, 防止luminfull找到image的border
                //用TopLeft和BottomRight來解決吧、、、
                for (int i = 0; i < contours.Length; i++)
                {
                    double area = Cv2.ContourArea(contours[i]);
                    // Areas are measured at quarter size, so 100 here is about 1600
                    // full-resolution pixels.
                    if (area < 100)
                    {
                        continue;
                    }
                    Rect rect = Cv2.BoundingRect(contours[i]);
                    // Regions whose bounding box comes within 10 quarter-size pixels of the
                    // content area's edge are skipped.
                    if (rect.TopLeft.X - p0.X < 10 || rect.TopLeft.Y - p0.Y < 10 || p1.X - rect.BottomRight.X < 10 || p1.Y - rect.BottomRight.Y < 10)
                    {
                        continue;
                    }
                    areas.Add((area, i));
                }
                if (areas.Count < 2)
                {
                    out_contours = new OpenCvSharp.Point[2][];
                    out_contours[0] = new OpenCvSharp.Point[0];
                    out_contours[1] = new OpenCvSharp.Point[0];
                    return (-1, -1, -1, -1, -1, -1, -1, (-1, -1));
                }

                areas.Sort((x, y) => x.area.CompareTo(y.area));
                var contour_arr = contours[areas[areas.Count - 1].index];
                var contour_arr_2 = contours[areas[areas.Count - 2].index];
                Moments whole = Cv2.Moments(contour_arr, false);
                double outer_x = whole.M10 / whole.M00 * 4;
                double outer_y = whole.M01 / whole.M00 * 4;
                Moments whole_2 = Cv2.Moments(contour_arr_2, false);
                double inner_x = whole_2.M10 / whole_2.M00 * 4;
                double inner_y = whole_2.M01 / whole_2.M00 * 4;
                // Equal X values give an angle of 0 and avoid dividing by zero.
                double radian = inner_x == outer_x ? 0 : Math.Atan((inner_y - outer_y) / (inner_x - outer_x));
                // Gives the angle from the outer centroid to the inner one, counterclockwise on
                // screen. Both dx ≥ 0 cases negate, and both dx < 0 cases take π minus the value;
                // dx = −10, dy = −10 gives 3π/4, which is up-left.
                if (radian < 0 && (inner_x - outer_x) >= 0)
                {
                    radian = -radian;
                }
                else if (radian >= 0 && (inner_x - outer_x) >= 0)
                {
                    radian = -radian;
                }
                else if (radian >= 0 && (inner_x - outer_x) < 0)
                {
                    radian = Math.PI - radian;
                }
                else
                {
                    radian = Math.PI - radian;
                }
                // Contour points are scaled in place to full resolution before being returned.
                for (int i = 0; i < contour_arr_2.Length; i++)
                {
                    contour_arr_2[i].X *= 4;
                    contour_arr_2[i].Y *= 4;
                }
                double radius = 0;
                for (int i = 0; i < contour_arr.Length; i++)
                {
                    contour_arr[i].X *= 4;
                    contour_arr[i].Y *= 4;
                    // The radius is the mean distance of the outer contour points from the outer
                    // centroid, in full-resolution pixels.
                    radius += Math.Sqrt((contour_arr[i].X - outer_x) * (contour_arr[i].X - outer_x) + (contour_arr[i].Y - outer_y) * (contour_arr[i].Y - outer_y));
                }
                radius /= contour_arr.Length;
                out_contours = new OpenCvSharp.Point[2][];
                out_contours[0] = contour_arr;
                out_contours[1] = contour_arr_2;
                // Field order: offsets from the reference, the angle, the angle minus T, the outer
                // centroid, the inner X, then the inner Y and the radius. Angles here are radians.
                return ((int)outer_x - X, (int)outer_y - Y, radian, radian - T, (int)outer_x, (int)outer_y, (int)inner_x, ((int)inner_y, radius));
            }

            // Casts 1000 rays from the reference point, 0.36 degrees apart, and on each looks for
            // the radius where a 30-pixel outer window is brightest relative to the window just
            // inside it.
            int contour_number = 1000;
            OpenCvSharp.Point[] points = new OpenCvSharp.Point[contour_number];
            int[] max_index = new int[contour_number];
            int[] g_thickness = new int[contour_number];
            for (int ss = 0; ss < contour_number; ss++)
            {
                double theta = ((double)ss) / ((double)contour_number) * 360;
                int max_val = 0, max_diff = -int.MaxValue, f_sum = 0, count = 0, g_max_val = 0,
                    dist_to_contour = 410, contour_end = 610, new_thickness = 30;
                // The reference must be more than 610 pixels from every border; in a 2000 × 2000
                // image X and Y must lie between 611 and 1389.
                if (!(X + contour_end < imageColor.Width && Y + contour_end < imageColor.Height
                    && X - contour_end > 0 && Y - contour_end > 0))
                {
                    Log.E($"Wrong Reference Point.", "FindOffset");
                    out_contours = new OpenCvSharp.Point[1][];
                    out_contours[0] = new OpenCvSharp.Point[0];
                    return (-1, -1, -1, -1, -1, -1, -1, (-1, -1));
                }
                // Samples every 3 pixels from 410 to 608. Exactly 440 is reached, so the branch
                // for i equal to 410 + 30 does run.
                for (int i = dist_to_contour; i < contour_end; i += 3)
                {
                    OpenCvSharp.Point pt = new OpenCvSharp.Point(X + (int)(i * Math.Cos(theta * Math.PI / 180)), Y + (int)(i * Math.Sin(theta * Math.PI / 180)));
                    f_sum += imageColor.At<byte>(pt.Y, pt.X);
                    if (i < dist_to_contour + new_thickness)
                        count += imageColor.At<byte>(pt.Y, pt.X);
                    else if (i == dist_to_contour + new_thickness)
                        max_val += imageColor.At<byte>(pt.Y, pt.X);
                    else if (i < dist_to_contour + new_thickness * 2)
                    {
                        max_val += imageColor.At<byte>(pt.Y, pt.X);
                        count += imageColor.At<byte>(Y + (int)((i - (i - dist_to_contour - new_thickness)) * Math.Sin(theta * Math.PI / 180)), X + (int)((i - (i - dist_to_contour - new_thickness)) * Math.Cos(theta * Math.PI / 180)));
                        count -= imageColor.At<byte>(Y + (int)((i - (i - dist_to_contour - new_thickness * 2)) * Math.Sin(theta * Math.PI / 180)), X + (int)((i - (i - dist_to_contour - new_thickness * 2)) * Math.Cos(theta * Math.PI / 180)));
                    }
                    else
                    {
                        max_val += imageColor.At<byte>(pt.Y, pt.X);
                        max_val -= imageColor.At<byte>(Y + (int)((i - new_thickness) * Math.Sin(theta * Math.PI / 180)), X + (int)((i - new_thickness) * Math.Cos(theta * Math.PI / 180)));
                        count += imageColor.At<byte>(Y + (int)((i - new_thickness) * Math.Sin(theta * Math.PI / 180)), X + (int)((i - new_thickness) * Math.Cos(theta * Math.PI / 180)));
                        count -= imageColor.At<byte>(Y + (int)((i - new_thickness * 2) * Math.Sin(theta * Math.PI / 180)), X + (int)((i - new_thickness * 2) * Math.Cos(theta * Math.PI / 180)));
                    }
                    // Difference between the outer and inner window sums. The best value fixes
                    // this ray's boundary at i − 30 and records the boundary point.
                    int tmp = max_val - count;
                    if (tmp > max_diff)
                    {
                        max_diff = tmp;
                        max_index[ss] = i - new_thickness;
                        points[ss] = new OpenCvSharp.Point(X + (int)((i - new_thickness) * Math.Cos(theta * Math.PI / 180)), Y + (int)((i - new_thickness) * Math.Sin(theta * Math.PI / 180)));
                    }
                    if (f_sum > g_max_val) g_max_val = f_sum;
                }
                g_thickness[ss] = max_diff;
            }
            // The mean best difference over all rays is the baseline that strong windows must
            // exceed.
            double average_thickness = g_thickness.Average();
            out_contours = new OpenCvSharp.Point[1][];
            out_contours[0] = points;
            double g_distance = double.MaxValue;
            int index = 0;
            int f_X = 0, f_Y = 0, new_max_diff = 0, new_count = 0, new_offset = 30,
                new_f_count = 0, new_f_X = 0, new_f_Y = 0, new_f_sum = 0;

            // Groups rays 0, 333 and 666 apart, three directions about 120 degrees apart, and
            // slides a 30-step window over the sums of their boundary radii and strengths.
            for (int ss = 0; ss < contour_number / 3; ss++)
            {
                new_max_diff += max_index[ss] + max_index[ss + contour_number / 3] + max_index[ss + contour_number * 2 / 3];
                new_count += g_thickness[ss] + g_thickness[ss + contour_number / 3] + g_thickness[ss + contour_number * 2 / 3];
                if (ss < new_offset) { continue; }
                new_max_diff -= max_index[ss - new_offset] + max_index[ss + contour_number / 3 - new_offset] + max_index[ss + contour_number * 2 / 3 - new_offset];
                new_count -= g_thickness[ss - new_offset] + g_thickness[ss + contour_number / 3 - new_offset] + g_thickness[ss + contour_number * 2 / 3 - new_offset];
                // Windows at or below the baseline are skipped. Stronger windows add their points
                // to the centroid and compete for the smallest summed radius, and the angle index
                // is taken at the window's middle.
                if (new_count < average_thickness * new_offset * 3) { continue; }
                else if (new_count > average_thickness * new_offset * 3)
                {
                    new_f_X += points[ss].X + points[ss + contour_number / 3].X + points[ss + contour_number * 2 / 3].X;
                    new_f_Y += points[ss].Y + points[ss + contour_number / 3].Y + points[ss + contour_number * 2 / 3].Y;
                    new_f_count += 3;
                    new_f_sum += 3;
                }
                if (new_max_diff < g_distance)
                {
                    g_distance = new_max_diff;
                    index = ss - (new_offset / 2);
                }
            }
            // No window exceeded the baseline, so there is no centroid and every field is −1.
            if (new_f_count == 0)
            {
                out_contours = new OpenCvSharp.Point[1][];
                out_contours[0] = new OpenCvSharp.Point[0];
                return (-1, -1, -1, -1, -1, -1, -1, (-1, -1));
            }
            // Converts the ray index to degrees; index 50 gives 18 degrees.
            double theta_offset = ((double)index) / ((double)contour_number) * 360;
            Console.WriteLine($"Delta theta: {theta_offset}");
            f_X = new_f_X / new_f_count;
            // new_f_sum always equals new_f_count, so X and Y are both averaged over the same
            // point count.
            f_Y = new_f_Y / new_f_sum;
            int x_offset_value = f_X - X;
            int y_offset_value = f_Y - Y;
            // Angles here are degrees: the ray angle, and T converted from radians minus that
            // angle. The inner-point slot holds a point at the chosen ray's boundary radius, and
            // the last field is 0.
            return (x_offset_value, y_offset_value, theta_offset,
                    -theta_offset + (T * 180 / Math.PI), f_X, f_Y,
                    X + (int)(max_index[index] * Math.Cos(theta_offset * Math.PI / 180)),
                    (Y + (int)(max_index[index] * Math.Sin(theta_offset * Math.PI / 180)), 0
                    ));
        }
        #endregion
        #endregion
        #endregion
    }
}
