/*
 * Finds the crossing points of straight lines in a loaded calibration image and turns their
 * spacing into a camera magnification value. Loading reads the chosen file into an OpenCV Mat that
 * is kept unmarked. Line detection blurs it, runs Canny and probabilistic Hough, intersects every
 * pair of segments, merges nearby hits, and fills the observable point list while drawing red dots
 * on a copy. The distance calculation works only on that list, so it must follow detection, and it
 * reads the camera pixel size from system settings. Sorting, row deletion and highlighting reorder
 * or redraw the same list over a fresh copy of the source image.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WeldingCommon.Settings;
using System.Windows;


namespace WeldingCommon.Views
{
    public class UCCameraPixelResolutionViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// One detected crossing: Index is its 1-based row number, VisionX and VisionY are its
        /// pixel position in the loaded image, and Distance is its neighbour spacing from the
        /// distance calculation (0 until then).
        /// </summary>
        public class CrossCoordinate : NotifyPropertyChangedBase
        {
            private int _Index;
            public int Index { get => _Index; set => SetProperty(ref _Index, value); }
            private int _VisionX;
            public int VisionX { get => _VisionX; set => SetProperty(ref _VisionX, value); }
            private int _VisionY;
            public int VisionY { get => _VisionY; set => SetProperty(ref _VisionY, value); }

            private double _Distance;
            public double Distance { get => _Distance; set => SetProperty(ref _Distance, value); }
        }

        #region field
        private readonly Logger Log = new Logger(nameof(UCCameraPixelResolutionViewModel));
        private readonly IAuroraEnvironment _Aurora = null;
        private SystemParameter _SystemParameter;


        private ObservableCollection<CrossCoordinate> _SelectedVisionCrossLineCoordinateList;
        private ObservableCollection<CrossCoordinate> _VisionCrossLineCoordinateList;
        private string _LoadImagePath;
        /// <summary>
        /// Unmarked source image; each redraw clones it, so dots from earlier draws never pile up.
        /// </summary>
        private OpenCvSharp.Mat _LoadImageMat;

        private BitmapSource _LoadImage;
        private double _CannyThreshold1;
        private double _CannyThreshold2;
        private double _RHO;
        private int _LineThreshold;
        private double _MinLineLength;
        private double _MaxLineGaps;
        private double _MergeClosePointDistance;

        /// <summary>
        /// Exclusive window of pixel distances that count as neighbour spacing in the distance
        /// calculation.
        /// </summary>
        private double _PixelDistanceMin;
        private double _PixelDistanceMax;



        private double _CrossDesignDistance;
        private double _CrossDistanceAverage;
        private double _CameraMagnificationResult;






        #endregion


        #region  Command
        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_LoadImage { get; }
        public ICommand CMD_FindCrossLine { get; }
        public ICommand CMD_CalculateDistance { get; }
        public ICommand CMD_SortDataList { get; }

        #endregion




        public ObservableCollection<CrossCoordinate> SelectedVisionCrossLineCoordinateList
        {
            get { return _SelectedVisionCrossLineCoordinateList; }
            set { SetProperty(ref _SelectedVisionCrossLineCoordinateList, value); }
        }
        public ObservableCollection<CrossCoordinate> VisionCrossLineCoordinateList
        {
            get { return _VisionCrossLineCoordinateList; }
            set { SetProperty(ref _VisionCrossLineCoordinateList, value); }
        }

        public BitmapSource LoadImage { get => _LoadImage; set => SetProperty(ref _LoadImage, value); }
        public double CannyThreshold1 { get => _CannyThreshold1; set => SetProperty(ref _CannyThreshold1, value); }
        public double CannyThreshold2 { get => _CannyThreshold2; set => SetProperty(ref _CannyThreshold2, value); }
        public double RHO { get => _RHO; set => SetProperty(ref _RHO, value); }
        public int LineThreshold { get => _LineThreshold; set => SetProperty(ref _LineThreshold, value); }
        public double MinLineLength { get => _MinLineLength; set => SetProperty(ref _MinLineLength, value); }
        public double MaxLineGaps { get => _MaxLineGaps; set => SetProperty(ref _MaxLineGaps, value); }
        public double MergeClosePointDistance { get => _MergeClosePointDistance; set => SetProperty(ref _MergeClosePointDistance, value); }
        public double PixelDistanceMin { get => _PixelDistanceMin; set => SetProperty(ref _PixelDistanceMin, value); }
        public double PixelDistanceMax { get => _PixelDistanceMax; set => SetProperty(ref _PixelDistanceMax, value); }
        public double CrossDesignDistance { get => _CrossDesignDistance; set => SetProperty(ref _CrossDesignDistance, value); }
        public double CrossDistanceAverage { get => _CrossDistanceAverage; set => SetProperty(ref _CrossDistanceAverage, value); }
        public double CameraMagnificationResult { get => _CameraMagnificationResult; set => SetProperty(ref _CameraMagnificationResult, value); }

        public UCCameraPixelResolutionViewModel(IAuroraEnvironment aurora)
        {
            _Aurora = aurora;
            // The `as` cast leaves _SystemParameter null when the entry is of some other type.
            _SystemParameter = aurora.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;
            VisionCrossLineCoordinateList = new ObservableCollection<CrossCoordinate>();
            SelectedVisionCrossLineCoordinateList = new ObservableCollection<CrossCoordinate>();
            InitVariable();

            CMD_LoadImage = new DelegateCommand(PerformCmdLoadImage);
            CMD_FindCrossLine = new DelegateCommand(PerformCmdFindCrossLine);
            CMD_CalculateDistance = new DelegateCommand(PerformCmdCalculateDistance);
            CMD_SortDataList = new DelegateCommand(PerformCmdSortDataList);
        }



        #region Private Function

        /// <summary>
        /// Starting parameters. CrossDesignDistance starts at 1 so the magnification divisor is
        /// nonzero, and neighbour distances strictly between 70 and 90 pixels are accepted.
        /// </summary>
        void InitVariable()
        {
            CannyThreshold1 = 50;
            CannyThreshold2 = 150;
            LineThreshold = 50;
            MinLineLength = 500;
            MaxLineGaps = 50;
            MergeClosePointDistance = 20;

            CrossDesignDistance = 1;
            CrossDistanceAverage = 0;
            CameraMagnificationResult = 0;

            PixelDistanceMin = 70;
            PixelDistanceMax = 90;
        }

        /// <summary>
        /// A cancelled dialog keeps any earlier path, so the previously chosen image is read again.
        /// With no path yet, the method returns before touching the image.
        /// </summary>
        private void PerformCmdLoadImage(object obj)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                _LoadImagePath = openFileDialog.FileName;
            }

            if (_LoadImagePath == null)
                return;

            // ImreadModes.Color gives a 3-channel Mat in BGR order, which is why the drawing
            // colours below are written as BGR.
            _LoadImageMat = OpenCvSharp.Cv2.ImRead(_LoadImagePath, ImreadModes.Color); // BGR (Color format)

            LoadImage = _LoadImageMat.ToBitmapSource();
        }


        private void PerformCmdFindCrossLine(object obj)
        {
            if (_LoadImageMat == null)
                return;
            // Apply Gaussian Blur
            Mat blurred = new Mat();
            OpenCvSharp.Cv2.GaussianBlur(_LoadImageMat, blurred, new OpenCvSharp.Size(5, 5), 0, 0);


            // Apply Canny
            Mat edges = new Mat();
            // With the defaults 50 and 150, gradients above 150 start edges and those above 50
            // only extend them; aperture 3, L1 gradient norm.
            OpenCvSharp.Cv2.Canny(blurred, edges, CannyThreshold1, CannyThreshold2, 3, false);


            // Apply Hough
            double rho = 1;
            double theta = Math.PI / 180;
            // Resolution is 1 pixel and 1 degree. A segment needs LineThreshold votes and at least
            // MinLineLength pixels, and gaps up to MaxLineGaps are bridged.
            var lines = OpenCvSharp.Cv2.HoughLinesP(edges, rho, theta, LineThreshold, MinLineLength, MaxLineGaps);
            List<OpenCvSharp.Point> intersections = new List<OpenCvSharp.Point>();  // 찾은 부분점들.

            // Find Intersections
            for (int i = 0; i < lines.Length; i++)
            {
                // Each unordered pair is tested once, so n segments give n(n-1)/2 tests; for
                // example, 10 segments give 45. Segments are treated as infinite lines, so a
                // crossing may lie outside both segments or outside the image.
                for (int j = i + 1; j < lines.Length; j++)
                {
                    var intersection = GetIntersection(lines[i].P1, lines[i].P2, lines[j].P1, lines[j].P2);
                    if (intersection == null || intersection == null)
                        continue;

                    if(intersection.HasValue)
                        intersections.Add(intersection.Value);
                }
            }


            // Merge close intersection points
            var mergedIntersections = MergeClosePoints(intersections);


            // Display Result Screen
            var imageWithLines = _LoadImageMat.Clone();
            // The list is cleared and refilled in place, so bound views keep the same collection.
            VisionCrossLineCoordinateList.Clear();
            foreach (var point in mergedIntersections)
            {
                // Keeps only points with 0 ≤ X ≤ Width and 0 ≤ Y ≤ Height.
                if(!(point.X >=0 && point.Y >= 0 && point.X <= _LoadImageMat.Width) || point.Y > _LoadImageMat.Height)
                    continue;

                Cv2.Circle(imageWithLines, point, 3, new Scalar(0, 0, 255), -1);


                CrossCoordinate AddData = new CrossCoordinate();
                AddData.Index = VisionCrossLineCoordinateList.Count + 1;
                AddData.VisionX = point.X;
                AddData.VisionY = point.Y;
                AddData.Distance = 0;
                VisionCrossLineCoordinateList.Add(AddData);
            }


            LoadImage = imageWithLines.ToBitmapSource();
        }


        /// <summary>
        /// For each point, neighbour distances inside the (PixelDistanceMin, PixelDistanceMax)
        /// window are averaged; if none fall inside, the nearest neighbour distance is used. With
        /// the defaults 70 and 90, neighbours at 80, 82 and 150 give (80+82)/2 = 81, while
        /// neighbours at 60 and 150 give 60.
        /// </summary>
        private void PerformCmdCalculateDistance(object obj)
        {
            try
            {
                foreach (var itemMain in VisionCrossLineCoordinateList)
                {
                    // This starting value survives when the list holds a single point, which then
                    // gets Distance 9999.
                    double distanceMin = 9999;
                    List<double> setDistance = new List<double>();
                    foreach (var itemTarget in VisionCrossLineCoordinateList)
                    {
                        // Skips the point itself so its zero self-distance is not counted.
                        if (itemMain == itemTarget)
                            continue;

                        double calcDistance = Math.Sqrt(
                                                        Math.Pow(itemTarget.VisionX - itemMain.VisionX, 2) +
                                                        Math.Pow(itemTarget.VisionY - itemMain.VisionY, 2));

                        if(calcDistance > PixelDistanceMin && calcDistance < PixelDistanceMax) 
                            setDistance.Add(calcDistance);

                        if (calcDistance < distanceMin)
                            distanceMin = calcDistance;
                        
                    }

                    if (setDistance.Count > 0)
                        itemMain.Distance = setDistance.Average();
                    else
                        itemMain.Distance = distanceMin;
                }

                // The average includes points that fell back to their nearest-neighbour distance.
                if (VisionCrossLineCoordinateList.Count > 0)
                    CrossDistanceAverage = VisionCrossLineCoordinateList.Average(x => x.Distance);
                else
                    CrossDistanceAverage = 0;

                // Example: an average of 80 pixels, CameraPixelSize 5 and CrossDesignDistance 1
                // give 80 × 5 / 1000 = 0.4.
                CameraMagnificationResult = (CrossDistanceAverage * (_SystemParameter.CameraPixelSize)) / (CrossDesignDistance * 1000);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reorders rows by VisionX for the parameter "X" or by VisionY for "Y"; any other string
        /// leaves the order unchanged. Index values are not renumbered, so after sorting they still
        /// show detection order.
        /// </summary>
        private void PerformCmdSortDataList(object commandParameter)
        {
            List<CrossCoordinate> setList = VisionCrossLineCoordinateList.ToList();
                
            switch ((string)commandParameter)
            {
                case "X":
                    setList.Sort((x, y) => x.VisionX.CompareTo(y.VisionX));
                    VisionCrossLineCoordinateList.Clear();
                    foreach (var item in setList)
                        VisionCrossLineCoordinateList.Add(item);
                    break;

                case "Y":
                    setList.Sort((x, y) => x.VisionY.CompareTo(y.VisionY));
                    VisionCrossLineCoordinateList.Clear();
                    foreach (var item in setList)
                        VisionCrossLineCoordinateList.Add(item);
                    break;
            }
        }


        #endregion



        #region Welding Table View 

        /// <summary>
        /// index is the zero-based row to remove, and larger indexes are ignored. The remaining
        /// rows are renumbered and redrawn: removing row 1 from A, B, C, D leaves A=1, C=2, D=3.
        /// </summary>
        public void DataGridItemDelete(int index)
        {
            try
            {
                if (index > VisionCrossLineCoordinateList.Count - 1)
                    return;

                VisionCrossLineCoordinateList.RemoveAt(index);

                // Refresh IndexNumber
                var imageWithLines = _LoadImageMat.Clone();
                for (int n = 0; n < VisionCrossLineCoordinateList.Count; n++)
                {
                    VisionCrossLineCoordinateList[n].Index = n + 1;
                    OpenCvSharp.Point point = new OpenCvSharp.Point(VisionCrossLineCoordinateList[n].VisionX, VisionCrossLineCoordinateList[n].VisionY);

                    Cv2.Circle(imageWithLines, point, 3, new Scalar(0, 0, 255), -1);
                }

                LoadImage = imageWithLines.ToBitmapSource();
            }
            catch (Exception)
            {

            }
            
        }

        /// <summary>
        /// index is a zero-based row, compared against each item's row position. That row is drawn as a
        /// large blue dot (BGR 255,0,0) and every other row as a small red dot.
        /// </summary>
        public void ReDrawIntersections(int index)
        {
            if (index > VisionCrossLineCoordinateList.Count - 1)
                return;

            // Starting from an unmarked copy clears any earlier highlight.
            var imageWithLines = _LoadImageMat.Clone();
            foreach (var itemMain in VisionCrossLineCoordinateList)
            {

                OpenCvSharp.Point point = new OpenCvSharp.Point(itemMain.VisionX, itemMain.VisionY);
                // IndexOf scans the list for each item, so redrawing n rows takes about n²
                // comparisons.
                if (VisionCrossLineCoordinateList.IndexOf(itemMain) == index)
                {
                    Cv2.Circle(imageWithLines, point, 10, new Scalar(255, 0, 0), -1);
                }
                else
                {
                    Cv2.Circle(imageWithLines, point, 3, new Scalar(0, 0, 255), -1);
                }
            }

            LoadImage = imageWithLines.ToBitmapSource();
        }
        #endregion Welding Table View




        #region ETC

        /// <summary>
        /// Treats p1–p2 and p3–p4 as infinite lines and solves for their crossing with the two-line
        /// determinant formula; a zero determinant means parallel or coincident lines and gives
        /// null. Example: (0,0)–(10,0) and (5,-5)–(5,5) give determinant 100 and crossing (500/100,
        /// 0/100) = (5, 0).
        /// </summary>
        private OpenCvSharp.Point? GetIntersection(OpenCvSharp.Point p1, OpenCvSharp.Point p2, OpenCvSharp.Point p3, OpenCvSharp.Point p4)
        {
            float determinant = (p1.X - p2.X) * (p3.Y - p4.Y) - (p1.Y - p2.Y) * (p3.X - p4.X);
            if (determinant == 0) return null; // Lines are parallel

            // The float casts keep the cross products out of integer arithmetic, and the result is
            // converted back to integer pixel coordinates.
            float intersectionX =
                (((float)p1.X * p2.Y - (float)p1.Y * p2.X) * (p3.X - p4.X) - (p1.X - p2.X) * ((float)p3.X * p4.Y - (float)p3.Y * p4.X)) /
                determinant;
            float intersectionY =
                (((float)p1.X * p2.Y - (float)p1.Y * p2.X) * (p3.Y - p4.Y) - (p1.Y - p2.Y) * ((float)p3.X * p4.Y - (float)p3.Y * p4.X)) /
                determinant;

            return new OpenCvSharp.Point(intersectionX, intersectionY);
        }

        /// <summary>
        /// Greedy clustering: the first remaining point seeds a cluster, each remaining point
        /// within MergeClosePointDistance of that seed (not of the cluster average) joins it, and
        /// the cluster is replaced by its average. With threshold 20, seed (100,100) takes
        /// (110,100) at distance 10 but not (130,100) at 30, giving (105,100), and (130,100) later
        /// seeds its own cluster. The input list is consumed.
        /// </summary>
        private List<OpenCvSharp.Point> MergeClosePoints(List<OpenCvSharp.Point> points)
        {
            Func<OpenCvSharp.Point, OpenCvSharp.Point, double> distance = (p1, p2) =>
                Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));

            if (points == null)
                return null;

            var merged = new List<OpenCvSharp.Point>();
            while (points.Count > 0)
            {
                var point = points[0];
                points.RemoveAt(0);

                var close = new List<OpenCvSharp.Point> { point };
                // Walking backwards lets RemoveAt run without shifting the indexes still to be
                // visited.
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    if (distance(point, points[i]) <= MergeClosePointDistance)
                    {
                        close.Add(points[i]);
                        points.RemoveAt(i);
                    }                    
                }
                var avgX = close.Average(p => p.X);
                var avgY = close.Average(p => p.Y);

                merged.Add(new OpenCvSharp.Point(avgX, avgY));
            }

            return merged;
        }




        #endregion

    }
}
