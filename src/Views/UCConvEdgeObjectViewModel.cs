/*
 * Drives an edge-inspection teaching page. It loads an image, finds a part's edge or center with
 * OpenCV (and, in one path, MIL), turns the edge into line and arc drawing objects through
 * ObjectGenerator, and writes them or measured offsets back into the teaching canvas objects.
 * Commands share state through fields: Load Image fills _ConvImageMat and the image size that
 * every pixel/mm conversion needs, edge detection fills _MaxContour, GenerateDrawingObject turns
 * it into _DestDrawObjectList and _PathList, and RecipeUpdate consumes that list. Find Reference
 * stores _Ref_x/_Ref_y/_Ref_t, Find Offset measures against them, and the object Recipe Update
 * applies the result. Tuning values start from the system parameter setting and can be saved back;
 * a manual RCC sequence can be started, and its result event redraws the path on the image it
 * sends.
 */
using Aurora.Api;
using Aurora.View;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner;
using CoreUnit.Scanner.UserControl.ScannerCanvas;
using Matrox.MatroxImagingLibrary;
using MilCommon;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Diagnostics;
using VisionCommon;

using ConfigurationManager = System.Configuration.ConfigurationManager;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;
using WeldingCommon.Utils;
using GUI;
using WeldingCommon.Vision.WeldingObjectGenerator;
using System;
using WeldingCommon.Settings;
using System.Windows.Forms;
using System.Runtime.Remoting.Channels;
using WeldingCommon.Data;
using MilCommon;
using System.Configuration;
using Newtonsoft.Json;
using WeldingCommon.Sequences;
using SystemParameter = WeldingCommon.Settings.SystemParameter;

namespace WeldingCommon.Views
{
    /// <summary>
    /// Pixel/mm conversions throughout use mm = pixels × CameraPixelSize / LensMagnification /
    /// 1000, with the origin moved to the image center and y flipped, since image rows grow
    /// downward while mm y grows upward. Canvas mm go back to pixels by the inverse, e.g. pixel
    /// size 5, magnification 2: 1 mm = 1 × 1000 / 5 × 2 = 400 px.
    /// </summary>
    public class UCConvEdgeObjectViewModel : NotifyPropertyChangedBase
    {
        private readonly Logger Log = new Logger("ConvEdgeObject");
        private readonly Aurora.IAuroraEnvironment _auroraEnv;
        /// <summary>
        /// Read from the running WPF application while the object is built, so the view model can
        /// only be constructed once Application.Current exists.
        /// </summary>
        private readonly IEventObservable _EventObservable = Aurora.ApplicationExt.AuroraEnv(System.Windows.Application.Current).EventObservable;
        /// <summary>
        /// Public backing field; writing it directly skips the setter, so no change notification
        /// and no button rebuild happen.
        /// </summary>
        public string _selectedOption = null;
        public ObservableCollection<string> Options { get; set; }
        /// <summary>
        /// Rebuilt by UpdateButtons on each SelectedOption change, so it must exist before
        /// SelectedOption is first assigned in the constructor.
        /// </summary>
        public ObservableCollection<ButtonViewModel> CurrentButtons { get; set; }

        #region property
        /// <summary>
        /// Any assignment, even of the same value, notifies and rebuilds the button list. Find
        /// Offset and Find Reference also hand this string to FindOffset and branch on "Vallerix"
        /// and "LFW".
        /// </summary>
        public string SelectedOption
        {
            get => _selectedOption;
            set
            {
                _selectedOption = value;
                OnPropertyChanged(nameof(SelectedOption));
                UpdateButtons();
            }
        }

        BitmapSource _OriginImage;
        public BitmapSource OriginImage
        {
            get => _OriginImage;
            set => SetProperty(ref _OriginImage, value);
        }
        BitmapSource _MaskedImage;
        public BitmapSource MaskedImage
        {
            get => _MaskedImage;
            set => SetProperty(ref _MaskedImage, value);
        }
        /// <summary>
        /// Each drawing method replaces this with a freshly annotated copy of _ConvImageMat, so
        /// marks from earlier commands never accumulate.
        /// </summary>
        BitmapSource _ResultImage;
        public BitmapSource ResultImage
        {
            get => _ResultImage;
            set => SetProperty(ref _ResultImage, value);
        }
        /// <summary>
        /// Binarization threshold for FindEdge, FindCenterPoint, FindOffset and
        /// FindMinContourForCenter; PerformCmdRecommendDetectParam may overwrite it.
        /// </summary>
        double _CVThreshold;
        public double CVThreshold
        {
            get => _CVThreshold;
            set => SetProperty(ref _CVThreshold, value);
        }
        /// <summary>
        /// The four shrink values go to FindEdge in this order. The recommendation searches only
        /// the first one (0 to 59); PerformCmdOffsetSave passes zero for all four.
        /// </summary>
        int _CVShrinkPixel;
        public int CVShrinkPixel
        {
            get => _CVShrinkPixel;
            set => SetProperty(ref _CVShrinkPixel, value);
        }
        int _CVShrinkPixel2;
        public int CVShrinkPixel2
        {
            get => _CVShrinkPixel2;
            set => SetProperty(ref _CVShrinkPixel2, value);
        }

        int _CVShrinkPixel3;
        public int CVShrinkPixel3
        {
            get => _CVShrinkPixel3;
            set => SetProperty(ref _CVShrinkPixel3, value);
        }

        int _CVShrinkPixel4;
        public int CVShrinkPixel4
        {
            get => _CVShrinkPixel4;
            set => SetProperty(ref _CVShrinkPixel4, value);
        }


        /// <summary>
        /// Expected radius in mm, turned into pixels as Radius × LensMagnification /
        /// CameraPixelSize × 1000, e.g. 10 × 2 / 5 × 1000 = 4000 px.
        /// </summary>
        double _Radius;
        public double Radius
        {
            get => _Radius;
            set => SetProperty(ref _Radius, value);
        }
        int _Margin;
        public int Margin
        {
            get => _Margin;
            set => SetProperty(ref _Margin, value);
        }
        /// <summary>
        /// Number of edge points requested from FindEdge; PerformCmdOffsetSave asks for 3600
        /// instead and then requires exactly that many.
        /// </summary>
        int _PointNum;
        public int PointNum
        {
            get => _PointNum;
            set => SetProperty(ref _PointNum, value);
        }
        double _DetectPointPercent;
        public double DetectPointPercent
        {
            get => _DetectPointPercent;
            set => SetProperty(ref _DetectPointPercent, value);
        }

        /// <summary>
        /// Loaded from the system parameters; not among the values PerformCmdSystemParameterSave
        /// writes back.
        /// </summary>
        int _CVMorpIterations;
        public int CVMorpIterations
        {
            get => _CVMorpIterations;
            set => SetProperty(ref _CVMorpIterations, value);
        }
        int _CVMorpMaskSize;
        public int CVMorpMaskSize
        {
            get => _CVMorpMaskSize;
            set => SetProperty(ref _CVMorpMaskSize, value);
        }

        /// <summary>
        /// The MIL values start from fixed numbers in the constructor rather than from the system
        /// parameters and are not saved back.
        /// </summary>
        double _MILThreshold;
        public double MILThreshold
        {
            get => _MILThreshold;
            set => SetProperty(ref _MILThreshold, value);
        }
        double _MILFillGapDist;
        public double MILFillGapDist
        {
            get => _MILFillGapDist;
            set => SetProperty(ref _MILFillGapDist, value);
        }

        double _MILShrinkDist;
        public double MILShrinkDist
        {
            get => _MILShrinkDist;
            set => SetProperty(ref _MILShrinkDist, value);
        }
        /// <summary>
        /// Sizes of the mask MaskingImage builds when an image is loaded; a change takes effect
        /// only at the next load.
        /// </summary>
        double _CVInnerCircleSize;
        public double CVInnerCircleSize
        {
            get => _CVInnerCircleSize;
            set => SetProperty(ref _CVInnerCircleSize, value);
        }
        double _CVOuterCircleSize;
        public double CVOuterCircleSize
        {
            get => _CVOuterCircleSize;
            set => SetProperty(ref _CVOuterCircleSize, value);
        }
        /// <summary>
        /// This value and the next, plus DrawObjectArcLengthMax and DrawObjectCenterXYDiffRange,
        /// are the four passed to SetInterlockProperties before each path generation.
        /// </summary>
        double _DrawObjectDistanceRange;
        public double DrawObjectDistanceRange
        {
            get => _DrawObjectDistanceRange; 
            set => SetProperty(ref _DrawObjectDistanceRange, value);
        }
        double _DrawObjectLengthSumDiffRange;
        public double DrawObjectLengthSumDiffRange
        {
            get => _DrawObjectLengthSumDiffRange;
            set => SetProperty(ref _DrawObjectLengthSumDiffRange, value);
        }

        /// <summary>
        /// Loaded and saved with the system parameters; not passed to the generator by the commands
        /// here.
        /// </summary>
        double _DrawObjectDistanceMin;
        public double DrawObjectDistanceMin
        {
            get => _DrawObjectDistanceMin;
            set => SetProperty(ref _DrawObjectDistanceMin, value);
        }

        double _DrawObjectDistanceMax;
        public double DrawObjectDistanceMax
        {
            get => _DrawObjectDistanceMax;
            set => SetProperty(ref _DrawObjectDistanceMax, value);
        }

        double _DrawObjectArcLengthMax;
        public double DrawObjectArcLengthMax
        {
            get => _DrawObjectArcLengthMax;
            set => SetProperty(ref _DrawObjectArcLengthMax, value);
        }

        double _DrawObjectCenterXYDiffRange;
        public double DrawObjectCenterXYDiffRange
        {
            get => _DrawObjectCenterXYDiffRange;
            set => SetProperty(ref _DrawObjectCenterXYDiffRange, value);
        }

        /// <summary>
        /// Arguments of CalculateAutoPath in the default generation mode; the ArcByAngle mode
        /// passes ObjectNumber instead.
        /// </summary>
        double _MergeDist;
        public double MergeDist
        {
            get => _MergeDist;
            set => SetProperty(ref _MergeDist, value);
        }
        uint _MaxArcRadius;
        public uint MaxArcRadius
        {
            get => _MaxArcRadius;
            set => SetProperty(ref _MaxArcRadius, value);
        }
        uint _LineTolerance;
        public uint LineTolerance
        {
            get => _LineTolerance;
            set => SetProperty(ref _LineTolerance, value);
        }
        uint _ArcTolerance;
        public uint ArcTolerance
        {
            get => _ArcTolerance;
            set => SetProperty(ref _ArcTolerance, value);
        }
        /// <summary>
        /// Width given to every drawing object ConvertPathItemToDrawingObjects produces.
        /// </summary>
        float _LineDefualtWidth;
        public float LineDefualtWidth
        {
            get => _LineDefualtWidth;
            set => SetProperty(ref _LineDefualtWidth, value);
        }

        int _ObjectNumber;
        /// <summary>
        /// Read only when _ObjectGenType is "ArcByAngle".
        /// </summary>
        public int ObjectNumber // 몇가지 각도에서 Offset을 추출할 건지
        {
            get => _ObjectNumber;
            set => SetProperty(ref _ObjectNumber, value);
        }

        #endregion
        #region Contour Correction property
        /// <summary>
        /// One row of the contour table: Index counts points across all contours from 0, and
        /// VisionX/VisionY are the pixel coordinates (y downward) stored as float.
        /// </summary>
        public class ContourList
        {
            public int Index { get; set; }
            public float VisionX { get; set; }
            public float VisionY { get; set; }
        }
        /// <summary>
        /// Refilled by UpdateDateCorrection after each detection; the same collection is cleared
        /// and refilled, so bound views see removals and additions rather than a new object.
        /// </summary>
        private ObservableCollection<ContourList> _ContourCorrection = new ObservableCollection<ContourList>();
        public ObservableCollection<ContourList> ContourCorrection
        {
            get => _ContourCorrection;
            set => SetProperty(ref _ContourCorrection, value);
        }
        #endregion
        #region Manual Offset property
        /// <summary>
        /// Display values only: Find Reference writes mm (X and Y rounded to two decimals) and
        /// degrees here, while matching uses _Ref_x, _Ref_y and _Ref_t.
        /// </summary>
        double _ReferenceX;
        public double ReferenceX
        {
            get => _ReferenceX;
            set => SetProperty(ref _ReferenceX, value);
        }
        double _ReferenceY;
        public double ReferenceY
        {
            get => _ReferenceY;
            set => SetProperty(ref _ReferenceY, value);
        }
        double _ReferenceTh;
        public double ReferenceTh
        {
            get => _ReferenceTh;
            set => SetProperty(ref _ReferenceTh, value);
        }
        /// <summary>
        /// Display values set by Find Offset in mm and degrees; the object Recipe Update uses
        /// _Offset_x, _Offset_y and _Offset_t instead.
        /// </summary>
        double _OffsetX;
        public double OffsetX
        {
            get => _OffsetX;
            set => SetProperty(ref _OffsetX, value);
        }
        double _OffsetY;
        public double OffsetY
        {
            get => _OffsetY;
            set => SetProperty(ref _OffsetY, value);
        }
        double _OffsetTh;
        public double OffsetTh
        {
            get => _OffsetTh;
            set => SetProperty(ref _OffsetTh, value);
        }
        #endregion
        public ICommand CMD_LoadImage { get; }
        public ICommand CMD_CheckRadiusImage { get; }
        public ICommand CMD_DetectImage { get; }
        public ICommand CMD_SaveImage { get; }
        public ICommand CMD_SaveCSV { get; }
        public ICommand CMD_GenerateDrawingObject { get; }
        public ICommand CMD_VisionTypeChanged { get; }
        public ICommand CMD_OffsetTypeChanged { get; }
        public ICommand CMD_ObjectGenTypeChanged { get; }
        public ICommand CMD_CenterDetectTest { get; }
        public ICommand CMD_RecommendDetectParam { get; }
        public ICommand CMD_RecipeUpdate { get; }
        public ICommand CMD_OffsetUpdate { get; }
        public ICommand CMD_OffsetSave { get; }
        public ICommand CMD_FindReference { get; }
        public ICommand CMD_FindObject { get; }
        public ICommand CMD_RecipeUpdateObject { get; }
        public ICommand CMD_FlyingSeqStart { get; }
        public ICommand CMD_FlyingSeqRun { get; }
        public ICommand CMD_FlyingSeqStop { get; }
        public ICommand CMD_SystemParamSave { get; }

        /// <summary>
        /// Handles filled by FindMilEdgeContour; each run allocates into these same fields.
        /// </summary>
        MIL_ID Edge_Contour_Context = MIL.M_NULL;
        MIL_ID Edge_Result = MIL.M_NULL;
        MIL_ID MedgeCalculate_graphicContext = MIL.M_NULL;
        MIL_ID MedgeCalculate_graphicList = MIL.M_NULL;
        MIL_ID MILGrayImage = MIL.M_NULL;
        MIL_ID MilBinaryImage = MIL.M_NULL;
        MIL_ID MILImage = MIL.M_NULL;

        /// <summary>
        /// _ManualRunRCC is resolved by name in the constructor and is the sequence started and
        /// stopped by the Flying Seq commands.
        /// </summary>
        ISequenceEntry _SequenceEntry;
        ISequence _ManualRunRCC;
        ISequence _AutoRunSMWSeq_wo_Scout;
        ISequence _AutoRunSMWSeq_Scout;

        /// <summary>
        /// _LoadImageMat is the file as read; _ConvImageMat is the working copy that detection and
        /// drawing use and that the manual run result can replace; _DetectImageMat is the scratch
        /// copy each draw step annotates; in this class _MaskedImageMat is read only by the
        /// loaded-image checks.
        /// </summary>
        Mat _LoadImageMat;
        Mat _DetectImageMat;
        Mat _ConvImageMat;
        Mat _MaskedImageMat;

        /// <summary>
        /// Mode strings set from the view: only "OpenCV" selects _MaxContour as path input, and
        /// only "ArcByAngle" selects CalculateAutoPathAngle.
        /// </summary>
        string _VisionType = "OpenCV";
        string _OffsetType = "Manual";
        string _ObjectGenType = "Auto";

        ObjectGenerator _ObjGenerator;
        CameraAgentBase _CameraAgent;
        Stopwatch _Stopwatch;
        string _ImagePath;
        /// <summary>
        /// Set by Check Radius; the threshold recommendation measures contour radii from it, and it
        /// is (0, 0) until Check Radius runs.
        /// </summary>
        OpenCvSharp.Point _CenterPoint;
        Point[][] _MaxContour;
        double[] _XCoordinates;
        double[] _YCoordinates;
        /// <summary>
        /// Written only by FindMilEdgeContour, as a single contour.
        /// </summary>
        Point[][] _EdgePoints;
        /// <summary>
        /// Objects from the last generation, consumed by RecipeUpdate; _PathList below is the same
        /// path in image pixels for DrawObject.
        /// </summary>
        List<IDrawObject> _DestDrawObjectList;
        /// <summary>
        /// _Offset_x/_Offset_y are mm and come from Find Offset; _Ref_x/_Ref_y are raw image pixels
        /// (y downward) and _Ref_t the angle, all from Find Reference.
        /// </summary>
        double _Offset_x;
        double _Offset_y;
        double _Offset_t;
        int _Ref_x;
        int _Ref_y;
        double _Ref_t;
        List<WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary.PathItem> _PathList;

        SystemParameter _SystemParam;
        ISettingEntry _SettingEntry;
        /// <summary>
        /// Static, so every instance shares one canvas reference; several commands re-read it from
        /// the main page before use.
        /// </summary>
        static ScannerCanvasUserCtrl _ScannerCanvasUserCtrl;
        double _CenterX;
        double _CenterY;
        /// <summary>
        /// Assigned only in PerformCmdLoadImage; before a load they are 0, which puts the
        /// conversion origin at the image corner.
        /// </summary>
        private double _ImageWidth;
        private double _ImageHeight;
        UnitPoint _Obejct_Center;
        Point[][] _MinContour;
        double _PixelResolution;

        SequenceDialog _SequenceDialog;
        /// <summary>
        /// Set by GetArcInfoFromRecipe from the RCC arc; DrawObject uses it to order each arc's
        /// start and end angles.
        /// </summary>
        CoreUnit.Control.UserControl.Canvas.Arc.eDirection _Draw_direction;
        #region initialize
        /// <summary>
        /// Order matters: CurrentButtons must exist before the SelectedOption setter runs
        /// UpdateButtons, and _SystemParam must resolve to a SystemParameter because pixel size and
        /// magnification are read from it immediately. Tuning properties are then copied from the
        /// setting object through their setters.
        /// </summary>
        public UCConvEdgeObjectViewModel(Aurora.IAuroraEnvironment aurora)
        {
            Options = new ObservableCollection<string> { "SMW", "Vallerix", "LFW" };
            CurrentButtons = new ObservableCollection<ButtonViewModel>(); // 초기화
            // The setter already runs UpdateButtons here, while every CMD_ property is still null,
            // so the buttons built now carry no commands.
            SelectedOption = Options[0]; // 기본값 설정

            CMD_LoadImage = new DelegateCommand(PerformCmdLoadImage);
            CMD_CheckRadiusImage = new DelegateCommand(PerformCmdCheckRadiusImage);
            CMD_DetectImage = new DelegateCommand(PerformCmdDetectImage);
            CMD_SaveImage = new DelegateCommand(PerformCmdSaveImage);
            CMD_SaveCSV = new DelegateCommand(PerformCmdSaveCSV);
            CMD_GenerateDrawingObject = new DelegateCommand(PerformCmdGenerateDrawingObject);
            CMD_VisionTypeChanged = new DelegateCommand(PerformCmdVisionTypeChanged);
            CMD_OffsetTypeChanged = new DelegateCommand(PerformCmdOffsetTypeChanged);
            CMD_ObjectGenTypeChanged = new DelegateCommand(PerformCmdObjectGenTypeChanged);
            CMD_CenterDetectTest = new DelegateCommand(PerformCmdCenterDetectTest);
            CMD_RecommendDetectParam = new DelegateCommand(PerformCmdRecommendDetectParam);
            CMD_RecipeUpdate = new DelegateCommand(PerformCmdRecipeUpdate);
            CMD_OffsetUpdate = new DelegateCommand(PerformCmdOffsetUpdate);
            CMD_OffsetSave = new DelegateCommand(PerformCmdOffsetSave);
            CMD_FindReference = new DelegateCommand(PerformCmdFindReference);
            CMD_FindObject = new DelegateCommand(PerformCmdFindObject);
            CMD_RecipeUpdateObject = new DelegateCommand(PerformCmdRecipeUpdateObject); 
            CMD_FlyingSeqStart = new DelegateCommand(PerformCmdFlyingSeqStart);
            CMD_FlyingSeqRun = new DelegateCommand(PerformCmdFlyingSeqRun);
            CMD_FlyingSeqStop = new DelegateCommand(PerformCmdFlyingSeqStop);
            CMD_SystemParamSave = new DelegateCommand(PerformCmdSystemParameterSave);

            _auroraEnv = aurora;
            _SequenceEntry = _auroraEnv.SequenceEntry;
            _ManualRunRCC = _SequenceEntry["SeqManualRunRCC"];
            // Results of the manual RCC sequence arrive as events under its name and are handled
            // on the UI dispatcher, because the handler replaces bound images.
            _EventObservable.AsObservable("SeqManualRunRCC")
                .ObserveOn(System.Windows.Application.Current.Dispatcher)
                .Subscribe(OnUpdateManualRunResult);


            // Uses the first FOV entry; when there is none, FirstOrDefault hands null to
            // GetCameraAgent.
            var fovInfo = VisionRecipeManager.GetFovInfos().FirstOrDefault();
            _CameraAgent = CameraAgentManager.GetCameraAgent(fovInfo);
            _SystemParam = aurora.SettingEntry["SystemParameterTELVINIX"] as SystemParameter;
            _SettingEntry = aurora.SettingEntry;
            _Stopwatch = new Stopwatch();
            // mm per pixel, e.g. pixel size 5 and magnification 2 give 5 / 2 / 1000 = 0.0025.
            _PixelResolution = _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000.0;
            _ObjGenerator = new ObjectGenerator(0, 0, _PixelResolution, 0, 0);
            // Only eOffsetType.manual selects "Manual"; every other value selects "CSV".
            if (_SystemParam.OffsetType == eOffsetType.manual)
            {
                _ObjGenerator.SetOffsetType("Manual");
            }
            else
            {
                _ObjGenerator.SetOffsetType("CSV");
            }
            // Without a CSV path only a warning is logged and the table stays unloaded until
            // Update Offset Table supplies a file.
            if (_SystemParam.OffsetCSVFile != null)
            {
                _ObjGenerator.setOffsetTable(_SystemParam.OffsetCSVFile, _SystemParam.LensMagnification,
                                            _SystemParam.CameraPixelSize);
            }
            else
            {
                Log.W($"Not exist CSV OffsetTable of Systemparameter");
            }
            // Rebuilds the buttons now that every command exists.
            UpdateButtons(); //초기화

            CVThreshold = _SystemParam.CVThreshold;
            CVMorpIterations = _SystemParam.CVMorpIterations;
            CVMorpMaskSize = _SystemParam.CVMorpMaskSize;
            CVShrinkPixel = _SystemParam.CVShrinkPixel;
            CVShrinkPixel2 = _SystemParam.CVShrinkPixel2;
            CVShrinkPixel3 = _SystemParam.CVShrinkPixel3;
            CVShrinkPixel4 = _SystemParam.CVShrinkPixel4;
            Radius = _SystemParam.Radius;
            Margin = _SystemParam.Margin;
            PointNum = _SystemParam.PointNum;
            DetectPointPercent = _SystemParam.DetectPointPercent;
            // The three MIL values are fixed here rather than read from the system parameters.
            MILThreshold = 10;
            MILFillGapDist = 20;
            MILShrinkDist = 40;
            CVInnerCircleSize = _SystemParam.CVInnerCircleSize;
            CVOuterCircleSize = _SystemParam.CVOuterCircleSize;
            MergeDist = _SystemParam.dMergeDist;
            MaxArcRadius = _SystemParam.nMaxArcRadius;
            LineTolerance = _SystemParam.nLineTolerance;
            ArcTolerance = _SystemParam.nArcTolerance;
            LineDefualtWidth = _SystemParam.fLineDefualtWidth;
            ObjectNumber = _SystemParam.ObjectNumber;
            DrawObjectDistanceMin = _SystemParam.DrawObjectDistanceMin;
            DrawObjectDistanceMax = _SystemParam.DrawObjectDistanceMax;
            DrawObjectDistanceRange = _SystemParam.DrawObjectDistanceRange;
            DrawObjectLengthSumDiffRange = _SystemParam.DrawObjectLengthSumDiffRange;
            DrawObjectArcLengthMax = _SystemParam.DrawObjectArcLengthMax;
            DrawObjectCenterXYDiffRange = _SystemParam.DrawObjectCenterXYDiffRange;
        }
        /// <summary>
        /// SMW gets six edge-to-recipe buttons, Vallerix and LFW get the same three
        /// reference/offset buttons, and any other value leaves the list empty.
        /// </summary>
        private void UpdateButtons()
        {
            CurrentButtons.Clear();

            if (SelectedOption == "SMW")
            {
                CurrentButtons.Add(new ButtonViewModel("Check Radius", CMD_CheckRadiusImage));
                CurrentButtons.Add(new ButtonViewModel("Edge Detect", CMD_DetectImage));
                CurrentButtons.Add(new ButtonViewModel("Generate Object", CMD_GenerateDrawingObject));
                CurrentButtons.Add(new ButtonViewModel("Recipe Update", CMD_RecipeUpdate));
                CurrentButtons.Add(new ButtonViewModel("Save Offset Table", CMD_OffsetSave));
                CurrentButtons.Add(new ButtonViewModel("Update Offset Table", CMD_OffsetUpdate));
            }
            else if (SelectedOption == "Vallerix")
            {
                CurrentButtons.Add(new ButtonViewModel("Find Reference", CMD_FindReference));
                CurrentButtons.Add(new ButtonViewModel("Find Offset", CMD_FindObject));
                CurrentButtons.Add(new ButtonViewModel("Recipe Update", CMD_RecipeUpdateObject));
            }
            else if (SelectedOption == "LFW")
            {
                CurrentButtons.Add(new ButtonViewModel("Find Reference", CMD_FindReference));
                CurrentButtons.Add(new ButtonViewModel("Find Offset", CMD_FindObject));
                CurrentButtons.Add(new ButtonViewModel("Recipe Update", CMD_RecipeUpdateObject));
            }
            // Makes WPF re-query CanExecute so the enabled state of the new buttons refreshes.
            CommandManager.InvalidateRequerySuggested();
        }

        //property background
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by SelectedOption; the other properties notify through SetProperty.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region systemParameter.json save
        /// <summary>
        /// Every answer except No proceeds. The reference is saved as _Ref_x/_Ref_y in raw image
        /// pixels and _Ref_t as stored, not the mm display values, under the same setting key the
        /// constructor loaded.
        /// </summary>
        private void PerformCmdSystemParameterSave(object obj)
        {
            MessageDialog.Result result = MessageDialog.Show(System.Windows.Application.Current.MainWindow, "RCC",
                                                             "Save RCC parameters in system parameters??",
                                                            MessageDialog.Type.YesOrNo);

            if (result == MessageDialog.Result.No)
            {
                return;
            }

            _SystemParam.CVThreshold = CVThreshold;
            _SystemParam.CVShrinkPixel = CVShrinkPixel;
            _SystemParam.CVShrinkPixel2 = CVShrinkPixel2;
            _SystemParam.CVShrinkPixel3 = CVShrinkPixel3;
            _SystemParam.CVShrinkPixel4 = CVShrinkPixel4;
            _SystemParam.Margin = Margin;
            _SystemParam.Radius = Radius;
            _SystemParam.PointNum = PointNum;
            _SystemParam.DetectPointPercent = DetectPointPercent;
            _SystemParam.dMergeDist = MergeDist;
            _SystemParam.nMaxArcRadius = MaxArcRadius;
            _SystemParam.nLineTolerance = LineTolerance;
            _SystemParam.nArcTolerance = ArcTolerance;
            _SystemParam.fLineDefualtWidth = LineDefualtWidth;
            _SystemParam.ObjectNumber = ObjectNumber;
            _SystemParam.DrawObjectDistanceMin = DrawObjectDistanceMin;
            _SystemParam.DrawObjectDistanceMax = DrawObjectDistanceMax;
            _SystemParam.DrawObjectDistanceRange = DrawObjectDistanceRange;
            _SystemParam.DrawObjectLengthSumDiffRange = DrawObjectLengthSumDiffRange;
            _SystemParam.DrawObjectArcLengthMax = DrawObjectArcLengthMax;
            _SystemParam.DrawObjectCenterXYDiffRange = DrawObjectCenterXYDiffRange;
            _SystemParam.ReferenceX = _Ref_x;
            _SystemParam.ReferenceY = _Ref_y;
            _SystemParam.ReferenceTh = _Ref_t;
            _SettingEntry.Save("SystemParameterTELVINIX", _SystemParam, "RCC");
        }
        #endregion

        #region property callbacks
        /// <summary>
        /// The (string) cast throws for a non-string parameter; only the exact value "OpenCV"
        /// selects the OpenCV contour and marker style elsewhere.
        /// </summary>
        private void PerformCmdVisionTypeChanged(object obj)
        {
            _VisionType = (string)obj;
        }
        /// <summary>
        /// Keeps the generator's offset mode in step with the view; the string goes through
        /// unchanged, as the constructor does with "Manual" and "CSV".
        /// </summary>
        private void PerformCmdOffsetTypeChanged(object obj)
        {
            _OffsetType = (string)obj;
            _ObjGenerator.SetOffsetType(_OffsetType);
        }

        private void PerformCmdObjectGenTypeChanged(object obj)
        {
            // Only "ArcByAngle" changes how GenerateDrawingObject computes the path.
            _ObjectGenType = (string)obj;
            _ObjGenerator.SetOffsetType(_ObjectGenType);
        }
        #endregion

        #region Button callback
        /// <summary>
        /// Writes ResultImage through a save dialog whose default name carries the month, day and
        /// time. Only OK writes; the encoder is JPEG for every filter choice, and FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        private void PerformCmdSaveImage(object obj)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "JPEG Image|*.jpg|PNG Image|*.png|Bitmap Image|*.bmp";
            sfd.Title = "Save an Image File";
            sfd.DefaultExt = "jpg";
            sfd.FileName = string.Format($"ResultImage_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.ToString("HHmmss")}.jpg");
            DialogResult result = sfd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string path = sfd.FileName;
                BitmapEncoder encoder = new JpegBitmapEncoder();

                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    encoder.Frames.Add(BitmapFrame.Create(ResultImage));
                    encoder.Save(stream);
                }
            }
        }
        /// <summary>
        /// Does nothing until a detection has filled _MaxContour.
        /// </summary>
        private void PerformCmdSaveCSV(object obj)
        {
            if (_MaxContour != null)
            {
                SaveContoursToCsv(_MaxContour);
            }
        }
        private void PerformCmdGenerateDrawingObject(object obj)
        {
            GenerateDrawingObject();
        }
        /// <summary>
        /// Edge to drawing objects: set interlock limits, load the recipe's RCC arc as base, feed
        /// the contour as a polygon, compute the path, convert it to objects, run the interlock
        /// check, write CSV, then fetch the pixel path and draw it. It stops early without an RCC
        /// arc or with an empty first contour; a failed interlock check only shows a message and
        /// processing continues.
        /// </summary>
        private void GenerateDrawingObject()
        {
            _ObjGenerator.SetInterlockProperties(DrawObjectDistanceRange, DrawObjectArcLengthMax, DrawObjectLengthSumDiffRange, DrawObjectCenterXYDiffRange);

            if (!GetArcInfoFromRecipe())
            {
                return;
            }
			// The emptiness test reads _MaxContour even when the vision type selects _EdgePoints
			// below.
			if (_MaxContour[0].Count() < 1)
			{
				Log.E("MaxContour is Null",$"{nameof(GenerateDrawingObject)}");
				return;
			}
            // Any vision type other than "OpenCV" uses _EdgePoints, which only FindMilEdgeContour
            // fills.
            if (_VisionType == "OpenCV")
            {
                _ObjGenerator.SetPolygonFromList(_MaxContour);
            }
            else
            {
                _ObjGenerator.SetPolygonFromList(_EdgePoints);
            }
            
            // ArcByAngle passes ObjectNumber; every other mode passes merge distance, maximum arc
            // radius and the two tolerances.
            if (_ObjectGenType == "ArcByAngle")
                _ObjGenerator.CalculateAutoPathAngle(ObjectNumber);
            else
                _ObjGenerator.CalculateAutoPath(_MergeDist, _MaxArcRadius, _LineTolerance, _ArcTolerance);
            // The out list replaces _DestDrawObjectList, which RecipeUpdate later inserts.
            _ObjGenerator.ConvertPathItemToDrawingObjects(LineDefualtWidth, out _DestDrawObjectList);

            if (!_ObjGenerator.CheckInterlockDrawingObjectPosition(_DestDrawObjectList))
            {
                MessageUtil.CreateAndShowMessageDialog("DrawObject Interlock check.", "Invalid DrawObject is found.");
            }
            // Saved with the mode string "Manual" whatever the current offset type.
            _ObjGenerator.SaveDrawingObjectsToCSV(_DestDrawObjectList, "Manual");

            double originDist = 0.0;
            foreach (var item in _DestDrawObjectList)
            {
                if (item is CoreUnit.Control.UserControl.Canvas.Line)
                {
                    if (((CoreUnit.Control.UserControl.Canvas.Line)item).MadebyRCC)
                    {
                        originDist += ((CoreUnit.Control.UserControl.Canvas.Line)item).Distance;
                    }
                }
                else if (item is CoreUnit.Control.UserControl.Canvas.Arc)
                {
                    if (((CoreUnit.Control.UserControl.Canvas.Arc)item).MadebyRCC)
                    {
                        originDist += ((CoreUnit.Control.UserControl.Canvas.Arc)item).Length;
                    }
                }
            }

            // _PathList holds the same path in image pixels; DrawObject returns without drawing if
            // it is null.
            _ObjGenerator.GetAutoPath(out _PathList);
            DrawObject();
        }

        /// <summary>
        /// Writes X,Y rows under DATA_PATH\_vision\EdgeContour named with the vision type and time
        /// to the second. Rows follow xCoordinates' length, so a shorter yCoordinates ends the file
        /// early with a logged error; the folder is not created here and any IO error is only
        /// logged.
        /// </summary>
        private void SaveCoordinatesToCsv(double[] xCoordinates, double[] yCoordinates)
        {
            string tempPath = System.IO.Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"),
                                                     "_vision",
                                                     "EdgeContour",
                                                     $"{_VisionType}_{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.ToString("HHmmss")}.csv");
            try
            {
                using (StreamWriter writer = new StreamWriter(tempPath))
                {
                    writer.WriteLine("X,Y");
                    for (int i = 0; i < xCoordinates.Length; i++)
                    {
                        writer.WriteLine($"{xCoordinates[i]},{yCoordinates[i]}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E(ex.Message,$"{nameof(SaveCoordinatesToCsv)}");
            }
        }
        #region save offset table
        /// <summary>
        /// One Theta,Offset row per index, into the Manual folder, which is not created here. The
        /// name is timed to the minute, so a second save within the same minute overwrites the
        /// first. Success shows the path; failures are only logged.
        /// </summary>
        private void SaveOffsetToCsv(double[] offset, double[] theta)
        {
            string tempPath = System.IO.Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"),
                                                     "_vision",
                                                     "EdgeContour",
                                                     "Manual",
                                                     $"Offset_{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.Hour}_{DateTime.Now.Minute}.csv");
            try
            {
                using (StreamWriter writer = new StreamWriter(tempPath))
                {
                    writer.WriteLine("Theta,Offset");
                    for (int i = 0; i < offset.Length; i++)
                    {
                        writer.WriteLine($"{theta[i]},{offset[i]}");
                    }
                }
                MessageUtil.CreateAndShowMessageDialog("Completed", "Offset table is saved as " + tempPath);
            }
            catch (Exception ex)
            {
                Log.E(ex.Message, $"{nameof(SaveOffsetToCsv)}");
            }
        }
        /// <summary>
        /// Loads a new offset table from the chosen file with the current magnification and pixel
        /// size; a cancelled dialog leaves the table as it was.
        /// </summary>
        private void PerformCmdOffsetUpdate(object obj)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            DialogResult result = ofd.ShowDialog();
            string filePath = "";
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                filePath = ofd.FileName;
            }

            if(filePath == "")
                return;

            _ObjGenerator.setOffsetTable(filePath,_SystemParam.LensMagnification,
                                            _SystemParam.CameraPixelSize);
        }
        #endregion
        /// <summary>
        /// Dumps every point of every contour with a 1-based running index, its pixel position and
        /// its mm position relative to the image center with y up. Example: pixel size 5,
        /// magnification 2, a 2000 × 1000 image: pixel (1200, 300) gives x = 200 × 0.0025 = 0.5 mm
        /// and y = (−300 + 500) × 0.0025 = 0.5 mm.
        /// </summary>
        private void SaveContoursToCsv(Point[][] maxcotours)
        {
            string tempDir = System.IO.Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"),
                                                     "_vision",
                                                     "EdgeContour",
                                                     "Manual");
            string tempPath = System.IO.Path.Combine(tempDir,
                                                     $"EdgeContour_{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now:HHmmss}.csv");
            try
            {
                // Created on demand, so the first save on a new machine does not fail on a missing
                // folder.
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }

                using (StreamWriter writer = new StreamWriter(tempPath))
                {
                    int dataIndex = 0;
                    writer.WriteLine("Index,X_pixel,Y_pixel,X_mm,Y_mm");
                    foreach (var ptList in maxcotours)
                    {
                        foreach (var pt in ptList)
                        {
                            dataIndex++;
                            double x = (pt.X - (_ImageWidth / 2)) * (_SystemParam.CameraPixelSize / _SystemParam.LensMagnification) / 1000;
                            double y = ((-pt.Y + (_ImageHeight / 2)) * (_SystemParam.CameraPixelSize / _SystemParam.LensMagnification)) / 1000;
                            writer.WriteLine($"{dataIndex},{pt.X},{pt.Y},{x},{y}");
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E(ex.Message, $"{nameof(SaveContoursToCsv)}");
            }
        }
        /// <summary>
        /// One file per day: the first call creates it with a header, later calls append a timed
        /// row; the folder is not created here.
        /// </summary>
        private void SaveCenterToCsv(double dCenterX, double dCenterY)
        {
            string tempPath = System.IO.Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH"),
                                                     "_vision",
                                                     "EdgeContour",
                                                     "Manual",
                                                     $"CenterDetect_{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}.csv");
            try
            {
                if (!File.Exists(tempPath))
                {
                    using (StreamWriter writer = new StreamWriter(tempPath, false))//파일 생성
                    {
                        writer.WriteLine("DateTime, CenterX, CenterY");
                        writer.WriteLine($"{DateTime.Now.ToString("HH:mm:ss")}, {dCenterX}, {dCenterY}");
                    }
                }
                else
                {
                    using (StreamWriter writer = new StreamWriter(tempPath, true))
                    {
                        writer.WriteLine($"{DateTime.Now.ToString("HH:mm:ss")}, {dCenterX}, {dCenterY}");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.E(ex.Message, $"{nameof(SaveCenterToCsv)}");
            }
        }

        /// <summary>
        /// The guard tests _MaskedImageMat while the search uses _ConvImageMat; Load Image sets
        /// both together. The found center is kept in _CenterPoint for the threshold recommendation
        /// and drawn with a circle of the expected radius. Example: Radius 10 mm, magnification 2,
        /// pixel size 5 give 10 × 2 / 5 × 1000 = 4000 px.
        /// </summary>
        private void PerformCmdCheckRadiusImage(object obj)
        {
            if (_MaskedImageMat == null)
            {
                MessageUtil.CreateAndShowMessageDialog("Detect Edge is failed.", "Detect Edge is failed. Please Load image.");
                return;
            }
            // Timing covers only the center search, not the drawing.
            _Stopwatch.Start();
            int radiusPixel = (int)(Radius * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000);
            _ObjGenerator.FindCenterPoint(_ConvImageMat, CVThreshold, out _CenterPoint);
            _Stopwatch.Stop();
            Log.I($"OpenCV Time : {(float)_Stopwatch.ElapsedMilliseconds}", $"{nameof(PerformCmdCheckRadiusImage)}");
            _Stopwatch.Reset();
            DrawCenterPointRadius(_CenterPoint, radiusPixel);
        }

        /// <summary>
        /// Seeds FindEdge with the center of the first Arc on layer 0, of any kind, converted from
        /// canvas mm to image pixels; with no arc the seed stays (0, 0). The contour goes to
        /// _MaxContour, then into the correction table and the result image.
        /// </summary>
        private void PerformCmdDetectImage(object obj)
        {
            if (_MaskedImageMat == null)
            {
                MessageUtil.CreateAndShowMessageDialog("Detect Edge is failed.", "Detect Edge is failed. Please Load image.");
                return;
            }
#region read arc info
            int centerX = 0;
            int centerY = 0;
            MainPage mainpage = CommonHelper.GetMainPage();
            // Stored in the static field, which PerformCmdRecommendDetectParam later reads without
            // re-reading it from the main page.
            _ScannerCanvasUserCtrl = mainpage.ScannerCanvasCtrlTeaching;
            foreach (IDrawObject item in _ScannerCanvasUserCtrl.Model.Layers[0].Objects)
            {
                if (item is CoreUnit.Control.UserControl.Canvas.Arc)
                {
                    CoreUnit.Control.UserControl.Canvas.Arc arc = (CoreUnit.Control.UserControl.Canvas.Arc)item;
                    // Canvas mm to image pixel with y flipped: center (1, 1) mm with pixel size 5,
                    // magnification 2 and a 2000 × 1000 image gives x = 1 × 1000 / 5 × 2 + 1000 =
                    // 1400 and y = −400 + 500 = 100.
                    centerX = (int)((arc.Center.X * 1000/ _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageWidth / 2));
                    centerY = (int)((-arc.Center.Y * 1000/ _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageHeight / 2));
                    break; //첫 번째 Arc만 찾는다
                }
            }
#endregion
            _Stopwatch.Start();
            int radiusPixel = (int)(Radius * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000);
            _ObjGenerator.FindEdge(_ConvImageMat,radiusPixel, Margin, PointNum, CVThreshold,
                                           centerX, centerY,CVShrinkPixel,CVShrinkPixel2,CVShrinkPixel3,CVShrinkPixel4,
                                           DetectPointPercent,out _MaxContour);
            _Stopwatch.Stop();
            Log.I($"OpenCV Time : {(float)_Stopwatch.ElapsedMilliseconds}", $"{nameof(PerformCmdDetectImage)}");
            _Stopwatch.Reset();

            //Edge Data Correction property update
            UpdateDateCorrection(_MaxContour);
            
            DrawCVEdgeContour(_MaxContour);
        }

        /// <summary>
        /// Flattens every contour into ContourCorrection under one running index from 0. An empty
        /// outer array returns before clearing and leaves the old table; an empty first contour
        /// clears the table and then returns.
        /// </summary>
        private void UpdateDateCorrection(Point[][] maxContours)
        {
            if ((maxContours.Count() < 1))
                return;

            //Edge Data Correction property update
            if (ContourCorrection.Count() != 0)
            {
                ContourCorrection.Clear();
            }

            // Checks _MaxContour rather than the parameter; every caller in this class passes
            // _MaxContour, so both are the same array.
            if (_MaxContour[0].Count() < 1)
            {
                Log.E("MaxContour is Null", $"{nameof(UpdateDateCorrection)}");
                return;
            }

            int index = 0;
            foreach (var ptList in maxContours)
            {
                foreach (var pt in ptList)
                {
                    ContourList contourdata = new ContourList();
                    contourdata.Index = index++;
                    contourdata.VisionX = pt.X;
                    contourdata.VisionY = pt.Y;
                    ContourCorrection.Add(contourdata);
                }
            }
        }

        /// <summary>
        /// Draws on a fresh copy of the working image. Thickness −1 fills the center dot (8 px in
        /// OpenCV mode, 3 px otherwise); the radius circle is 2 px wide and its radius is truncated
        /// to int.
        /// </summary>
        private void DrawCenterPointRadius(OpenCvSharp.Point center_point, double radius)
        {
            _DetectImageMat = _ConvImageMat.Clone();
            if (_VisionType == "OpenCV")
            {
                Cv2.Circle(_DetectImageMat, center_point, 8, new OpenCvSharp.Scalar(0, 255, 0), -1);
                Cv2.Circle(_DetectImageMat, center_point, (int)radius, new OpenCvSharp.Scalar(0, 255, 0), 2);
            }
            else
            {
                Cv2.Circle(_DetectImageMat, center_point, 3, new OpenCvSharp.Scalar(0, 255, 0), -1);
                Cv2.Circle(_DetectImageMat, center_point, (int)radius, new OpenCvSharp.Scalar(0, 255, 0), 2);
            }
            ResultImage = _DetectImageMat.ToBitmapSource();
        }
        /// <summary>
        /// Draws all contours (index −1) on a fresh copy, green in OpenCV mode and red otherwise
        /// (colors are BGR); an empty first contour shows the plain copy.
        /// </summary>
        private void DrawCVEdgeContour(Point[][] maxContour)
        {
            _DetectImageMat = _ConvImageMat.Clone();
            if (maxContour[0].Count() < 1)
            {
                ResultImage = _DetectImageMat.ToBitmapSource();
                return;
            }
            if (_VisionType == "OpenCV")
            {
                Cv2.DrawContours(_DetectImageMat, maxContour, -1, new OpenCvSharp.Scalar(0, 255, 0), 2);
            }
            else
            {
                Cv2.DrawContours(_DetectImageMat, maxContour, -1, new OpenCvSharp.Scalar(0, 0, 255), 2);
            }
            ResultImage = _DetectImageMat.ToBitmapSource();
        }

        /// <summary>
        /// Uses the bounding box of the first contour. Width / 2 and Height / 2 are integer
        /// divisions done before the sum, e.g. X 100 and Width 301 give 100 + 150 = 250. The center
        /// is converted to mm about the image center with y up, kept in _CenterX/_CenterY, marked
        /// with a red cross 100 px across and shown to two decimals.
        /// </summary>
        private void DrawCVCenterContour(Point[][] minContour)
        {
            _DetectImageMat = _ConvImageMat.Clone();

            Rect boundingBox = Cv2.BoundingRect(minContour[0]);
            double centerX = boundingBox.X + boundingBox.Width / 2;
            double centerY = boundingBox.Y + boundingBox.Height / 2;
            double dRealposX = (centerX - (_DetectImageMat.Width / 2)) * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000; //mm 단위
            double dRealposY = ((_DetectImageMat.Height / 2) - centerY) * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000; //mm 단위
            _CenterX = dRealposX;
            _CenterY = dRealposY;
            Cv2.DrawContours(_DetectImageMat, minContour, -1, new OpenCvSharp.Scalar(0, 255, 0), 2);
            Cv2.Line(_DetectImageMat, new OpenCvSharp.Point(centerX-50, centerY), new OpenCvSharp.Point(centerX+50, centerY), new OpenCvSharp.Scalar(0, 0, 255), 5);
            Cv2.Line(_DetectImageMat, new OpenCvSharp.Point(centerX, centerY-50), new OpenCvSharp.Point(centerX, centerY+50), new OpenCvSharp.Scalar(0, 0, 255), 5);
            ResultImage = _DetectImageMat.ToBitmapSource();
            MessageUtil.CreateAndShowMessageDialog("Circle Find Success", $"{dRealposX:0.00} , {dRealposY:0.00}");
        }


        /// <summary>
        /// Reads the file as a 3-channel color image, shows it, makes the working copy and builds
        /// the mask. A cancelled dialog returns only when no path was ever chosen; after an earlier
        /// load it reads that earlier file again.
        /// </summary>
        private void PerformCmdLoadImage(object obj)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            DialogResult result = ofd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                _ImagePath = ofd.FileName;
            }
            if (_ImagePath == null)
                return;
            _LoadImageMat = Cv2.ImRead(_ImagePath, ImreadModes.Color);
            OriginImage = _LoadImageMat.ToBitmapSource();
            _ConvImageMat = _LoadImageMat.Clone();
            // The generator and every pixel/mm conversion depend on these sizes, so later commands
            // assume an image has been loaded.
            _ObjGenerator.SetImageSize(_LoadImageMat.Width,_LoadImageMat.Height);
            _ImageWidth = _LoadImageMat.Width;
            _ImageHeight = _LoadImageMat.Height;
            _MaskedImageMat = _ObjGenerator.MaskingImage(_ConvImageMat, CVInnerCircleSize, CVOuterCircleSize);
            MaskedImage = _MaskedImageMat.ToBitmapSource();
        }

        /// <summary>
        /// MIL route to an edge contour: restores the file at _ImagePath on camera 0's MIL system,
        /// converts it to an 8-bit luminance buffer, binarizes it into a 1-bit buffer and runs the
        /// edge context on it. Contours whose value in contourLengths equals the largest are kept,
        /// their coordinates are pulled toward their mean by MILShrinkDist, and the result is
        /// stored as the single contour in _EdgePoints.
        /// </summary>
        private void FindMilEdgeContour(double milThreshold, double milFillGapDist)
        {
            CamConfig deviceConfig = VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(eCamId.Cam0.ToString()) as CamConfig;
            var system_id = MilEnvironment.Instance.GetSystem(deviceConfig.CamConnConfig.BoardType, deviceConfig.CamConnConfig.BoardSlotPos);

            // Uses the path chosen in Load Image, not the working Mat, so a replaced _ConvImageMat
            // has no effect here.
            MIL.MbufRestore(_ImagePath, system_id, ref MILImage);
            // Create a graphic context and list, and a edge context.
            MIL.MgraAlloc(system_id, ref MedgeCalculate_graphicContext);
            MIL.MgraAllocList(system_id, MIL.M_DEFAULT, ref MedgeCalculate_graphicList);
            MIL.MedgeAlloc(system_id, 2048L, MIL.M_DEFAULT, ref Edge_Contour_Context);

            MIL.MbufAlloc2d(system_id,
                            MIL.MbufInquire(MILImage, MIL.M_SIZE_X, MIL.M_NULL),
                            MIL.MbufInquire(MILImage, MIL.M_SIZE_Y, MIL.M_NULL),
                            8 + MIL.M_UNSIGNED,
                            MIL.M_IMAGE + MIL.M_PROC + MIL.M_DISP,
                            ref MILGrayImage);
            //RGB -> Gray Conversion
            MIL.MimConvert(MILImage, MILGrayImage, MIL.M_RGB_TO_L);

            MIL.MbufAlloc2d(system_id,
                MIL.MbufInquire(MILGrayImage, MIL.M_SIZE_X, MIL.M_NULL),
                MIL.MbufInquire(MILGrayImage, MIL.M_SIZE_Y, MIL.M_NULL),
                1,
                MIL.M_IMAGE + MIL.M_PROC + MIL.M_DISP,
                ref MilBinaryImage);
            MIL.MimBinarize(MILGrayImage, MilBinaryImage, 87L, milThreshold, MIL.M_NULL);

            MIL.MedgeControl(Edge_Contour_Context, 44L, milFillGapDist);
            MIL.MedgeControl(Edge_Contour_Context, 888L, MIL.M_ENABLE);
            MIL.MedgeControl(Edge_Contour_Context, 167772176L, MIL.M_ENABLE);

            #region Calculate & Get Results
            MIL.MedgeAllocResult(system_id, MIL.M_DEFAULT, ref Edge_Result);

            MIL.MedgeCalculate(Edge_Contour_Context, MilBinaryImage, MIL.M_NULL, MIL.M_NULL, MIL.M_NULL, Edge_Result, MIL.M_DEFAULT);

            MIL_INT NumberOfContours = 0;
            MIL.MedgeGetResult(Edge_Result, MIL.M_DEFAULT, 549755815785L, ref NumberOfContours);

            // With no contour found nothing below runs, so _XCoordinates, _YCoordinates and
            // _EdgePoints keep their earlier values.
            if (NumberOfContours > 0)
            {
                double[] contourLengths = new double[NumberOfContours];
                MIL.MedgeGetResult(Edge_Result, MIL.M_DEFAULT, 16L, contourLengths);

                // Selecting with M_EQUAL against the maximum keeps any contour tied with it; the
                // count read next sizes the coordinate arrays.
                double maxLength = contourLengths.Max();
                MIL.MedgeSelect(Edge_Result, 257L, 16L, MIL.M_EQUAL, maxLength, MIL.M_NULL);

                MIL_INT NumberOfContour_contours = 0;
                MIL.MedgeGetResult(Edge_Result, MIL.M_DEFAULT, 549755813944L, ref NumberOfContour_contours);

                if (NumberOfContour_contours > 0)
                {
                    _XCoordinates = new double[NumberOfContour_contours];
                    _YCoordinates = new double[NumberOfContour_contours];
                    MIL.MedgeGetResult(Edge_Result, MIL.M_DEFAULT, 65L, _XCoordinates);
                    MIL.MedgeGetResult(Edge_Result, MIL.M_DEFAULT, 144L, _YCoordinates);
                    //Shrink contour fitting to pixel data (압착시킴)
                    double meanX = _XCoordinates.Average();
                    double meanY = _YCoordinates.Average();
                    for (int i = 0; i < NumberOfContour_contours; i++)
                    {
                        double dx = _XCoordinates[i] - meanX;
                        double dy = _YCoordinates[i] - meanY;
                        double distance = Math.Sqrt(dx * dx + dy * dy);

                        double newDistance = distance - MILShrinkDist;
                        double ratio = newDistance / distance;

                        _XCoordinates[i] = meanX + dx * ratio;
                        _YCoordinates[i] = meanY + dy * ratio;
                    }
                    // The int casts drop fractions, e.g. 123.9 becomes 123.
                    _EdgePoints = new Point[1][];
                    _EdgePoints[0] = new Point[NumberOfContour_contours];
                    for (int i = 0; i < NumberOfContour_contours; i++)
                    {
                        _EdgePoints[0][i] = new Point((int)_XCoordinates[i], (int)_YCoordinates[i]);
                    }
                }
            }
        }
        #endregion

        #region CV Drawing Object property update
        /// <summary>
        /// Draws _PathList on a fresh copy of the working image: lines as segments and arcs as
        /// circular ellipse pieces, all red and 6 px thick. Coordinates come back as long pixel
        /// values; Convert.ToInt32 throws OverflowException outside the int range. Null items are
        /// skipped and other path types draw nothing.
        /// </summary>
        private void DrawObject()
        {
            if (_PathList == null)
            {
                return;
            }
            _DetectImageMat = _ConvImageMat.Clone();

            foreach (var item in _PathList)
            {
                if (item != null)
                {
                    if (item.GetPathType() == WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary.PathItem._PathType.Line)
                    {
                        Point StartPoint;
                        long item_x, item_y;
                        item.GetStart(out item_x, out item_y);

                        StartPoint.X = System.Convert.ToInt32(item_x);
                        StartPoint.Y = System.Convert.ToInt32(item_y);

                        Point EndPoint;
                        long item_x2, item_y2;
                        item.GetEnd(out item_x2, out item_y2);

                        EndPoint.X = System.Convert.ToInt32(item_x2);
                        EndPoint.Y = System.Convert.ToInt32(item_y2);

                        Cv2.Line(_DetectImageMat, StartPoint, EndPoint, new OpenCvSharp.Scalar(0, 0, 255), 6);

                    }
                    else if (item.GetPathType() == WeldingCommon.Vision.WeldingObjectGenerator.PathEditorLibrary.PathItem._PathType.Arc)
                    {
                        Point ArcStartPoint;
                        long item_x, item_y;
                        item.GetStart(out item_x, out item_y);

                        ArcStartPoint.X = System.Convert.ToInt32(item_x);
                        ArcStartPoint.Y = System.Convert.ToInt32(item_y);

                        Point ArcEndPoint;
                        long item_x2, item_y2;
                        item.GetEnd(out item_x2, out item_y2);

                        ArcEndPoint.X = System.Convert.ToInt32(item_x2);
                        ArcEndPoint.Y = System.Convert.ToInt32(item_y2);

                        Point ArcCenterPoint;
                        long center_x, center_y;
                        item.GetCenter(out center_x, out center_y);

                        ArcCenterPoint.X = System.Convert.ToInt32(center_x);
                        ArcCenterPoint.Y = System.Convert.ToInt32(center_y);

                        double Radius = System.Convert.ToDouble(item.GetRadius());
                        // Atan2 on image coordinates gives −180° to 180°, which the next two
                        // checks move into 0° to 360°.
                        double startAngle = Math.Atan2(ArcStartPoint.Y - ArcCenterPoint.Y, ArcStartPoint.X - ArcCenterPoint.X) * 180.0 / Math.PI;
                        double endAngle = Math.Atan2(ArcEndPoint.Y - ArcCenterPoint.Y, ArcEndPoint.X - ArcCenterPoint.X) * 180.0 / Math.PI;

                        if (startAngle < 0)
                        {
                            startAngle += 360;
                        }
                        if (endAngle < 0)
                        {
                            endAngle += 360;
                        }

                        // Cv2.Ellipse sweeps from startAngle to endAngle, so the pair is ordered
                        // by direction: CW with start 350 and end 10 becomes 350 → 370; the other
                        // direction with start 10 and end 350 becomes 370 → 350.
                        if (_Draw_direction == CoreUnit.Control.UserControl.Canvas.Arc.eDirection.CW) //시계 방향
                        {
                            if (endAngle < startAngle)
                                endAngle += 360;
                        }
                        else //반시계 방향
                        {
                            if (startAngle < endAngle)
                                startAngle += 360;
                        }
                        // Equal axes make the ellipse a circle of the path radius; rotation 0
                        // keeps the angles as computed.
                        Cv2.Ellipse(_DetectImageMat, ArcCenterPoint, new OpenCvSharp.Size(Radius, Radius), 0, startAngle, endAngle, new Scalar(0, 0, 255), 6);
                    }
                }
            }
            ResultImage = _DetectImageMat.ToBitmapSource();
        }
        #endregion

        /// <summary>
        /// Runs the center search on the working image; _MinContour keeps the outline that
        /// DrawCVCenterContour measures.
        /// </summary>
        private void PerformCmdCenterDetectTest(object obj)
        {
            _MinContour = FindMinContourForCenter(_ConvImageMat, CVThreshold);
            DrawCVCenterContour(_MinContour);
        }

        /// <summary>
        /// Two searches after a Yes: first CVThreshold, then the first shrink value, each followed
        /// by a fresh detection and display; it ends with a full GenerateDrawingObject. It reads
        /// the static canvas as last set by another command and measures against _CenterPoint from
        /// Check Radius.
        /// </summary>
        private void PerformCmdRecommendDetectParam(object obj)
        {
            MessageDialog.Result result = MessageDialog.Show(System.Windows.Application.Current.MainWindow, "RCC",
                                                             "Recommend EdgeDetect parameters(Threshold, ShrinkPixel)?",
                                                            MessageDialog.Type.YesOrNo);

            if (result == MessageDialog.Result.No)
            {
                return;
            }

            // The threshold search tries 20 values: CVThreshold, CVThreshold + 1, up to
            // CVThreshold + 19.
            double thresh = CVThreshold;
            int shrink_search_count = 20;

            Func<double,double,double> magnitude = (x, y) => Math.Sqrt(x * x + y * y);
            double threshold = CVThreshold;
            // Both start at 9999. distanceDiff is declared outside the loop and not reset, so it
            // carries the smallest gap seen in any pass so far, and threshold changes only in a
            // pass that lowers that overall minimum.
            double TotalDistDiff = 9999;
            double distanceDiff = 9999;
            double radius;

            int centerX = 0;
            int centerY = 0;

            #region read arc info
            foreach (IDrawObject item in _ScannerCanvasUserCtrl.Model.Layers[0].Objects)
            {
                if (item is CoreUnit.Control.UserControl.Canvas.Arc)
                {
                    CoreUnit.Control.UserControl.Canvas.Arc arc = (CoreUnit.Control.UserControl.Canvas.Arc)item;
                    centerX = (int)((arc.Center.X * 1000 / _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageWidth / 2));
                    centerY = (int)((-arc.Center.Y * 1000 / _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageHeight / 2));
                    break; //첫 번째 Arc만 찾는다
                }
            }
            #endregion

            int radiusPixel = (int)(Radius * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000);
            #region find thresh 
            for (int i = 0; i < shrink_search_count; i++)
            {
                _ObjGenerator.FindEdge(_ConvImageMat, radiusPixel, Margin, PointNum, thresh,
                                               centerX, centerY, CVShrinkPixel, CVShrinkPixel2, CVShrinkPixel3, CVShrinkPixel4,
                                               DetectPointPercent, out _MaxContour);
                for (int j = 0; j < _MaxContour[0].Length; j++)
                {
                    // Gap between a point's distance from _CenterPoint and the expected radius,
                    // e.g. a point 3990 px away with radiusPixel 4000 gives 10.
                    radius = magnitude(_MaxContour[0][j].X - _CenterPoint.X, _MaxContour[0][j].Y - _CenterPoint.Y);
                    double diff = Math.Abs(radiusPixel - radius);
                    if (distanceDiff > diff)
                    {
                        distanceDiff = diff;
                    }
                }
                if (TotalDistDiff > distanceDiff)
                {
                    TotalDistDiff = distanceDiff;
                    threshold = thresh;
                }
                thresh++;
            }
            // Commits the chosen threshold to the bound property and re-runs detection so the
            // table and image match it.
            CVThreshold = threshold;
            _ObjGenerator.FindEdge(_ConvImageMat, radiusPixel, Margin, PointNum, CVThreshold,
                                           centerX, centerY, CVShrinkPixel, CVShrinkPixel2, CVShrinkPixel3, CVShrinkPixel4,
                                           DetectPointPercent, out _MaxContour);
            UpdateDateCorrection(_MaxContour);
            DrawCVEdgeContour(_MaxContour);
            #endregion
            #region find shrinkpixel
            // The shrink search needs the same interlock limits and base arc as
            // GenerateDrawingObject; without an RCC arc it stops after the threshold step.
            _ObjGenerator.SetInterlockProperties(DrawObjectDistanceRange, DrawObjectArcLengthMax, DrawObjectLengthSumDiffRange, DrawObjectCenterXYDiffRange);

            if (!GetArcInfoFromRecipe())
            {
                return;
            }

            // Tries first shrink values 0 to 59 while the other three stay fixed, regenerating the
            // path each time with CalculateAutoPath whatever _ObjectGenType is. Each candidate is
            // scored by how far the average start point (PF1) distance from the detected contour
            // center lies from the base arc radius; ties keep the smaller value.
            int mintestCount = 60;
            double minShrinkdist = 9999;
            double shrinkdist = 0;
            int shrinkThresh = 0;

            for (int i = 0; i < mintestCount; i++)
            {
                _ObjGenerator.FindEdge(_ConvImageMat, radiusPixel, Margin, PointNum, CVThreshold,
                                               centerX, centerY, i, CVShrinkPixel2, CVShrinkPixel3, CVShrinkPixel4,
                                               DetectPointPercent, out _MaxContour);
                if (_VisionType == "OpenCV")
                {
                    _ObjGenerator.SetPolygonFromList(_MaxContour);
                }
                else
                {
                    _ObjGenerator.SetPolygonFromList(_EdgePoints);
                }

                _ObjGenerator.CalculateAutoPath(MergeDist, MaxArcRadius, LineTolerance, ArcTolerance);
                _ObjGenerator.ConvertPathItemToDrawingObjects(LineDefualtWidth, out _DestDrawObjectList);
                // The interlock result is not read here; every candidate is scored whether or not
                // it passes.
                _ObjGenerator.CheckInterlockDrawingObjectPosition(_DestDrawObjectList);

                shrinkdist = 0;
                List<double> startPointDistances = new List<double>();
                foreach (var item in _DestDrawObjectList)
                {
                    startPointDistances.Add(magnitude(item.PF1.X - _ObjGenerator.DetectedContourCenter.X, item.PF1.Y - _ObjGenerator.DetectedContourCenter.Y));
                }
                // Example: start points averaging 20.3 from the center against a base radius of
                // 20.0 score 0.3.
                shrinkdist = Math.Abs(startPointDistances.Average() - _ObjGenerator.m_OriginArc.Radius);

                if (minShrinkdist > shrinkdist)
                {
                    minShrinkdist = shrinkdist;
                    shrinkThresh = i;
                }
            }
            // Only the first shrink value is replaced; one more detection applies it, and
            // GenerateDrawingObject then draws the path and writes its CSV.
            CVShrinkPixel = shrinkThresh;

            _ObjGenerator.FindEdge(_ConvImageMat, radiusPixel, Margin, PointNum, CVThreshold,
                                           centerX, centerY, CVShrinkPixel, CVShrinkPixel2, CVShrinkPixel3, CVShrinkPixel4,
                                           DetectPointPercent, out _MaxContour);
            UpdateDateCorrection(_MaxContour);
            DrawCVEdgeContour(_MaxContour);
            GenerateDrawingObject();
            #endregion
            #endregion
        }


        /// <summary>
        /// Only an explicit No cancels; RecipeUpdate then swaps the generated objects into the
        /// canvas.
        /// </summary>
        private void PerformCmdRecipeUpdate(object obj)
        {
            MessageDialog.Result result = MessageDialog.Show(System.Windows.Application.Current.MainWindow, "RCC",
                                                             "Update the RCC object in the Recipe?",
                                                            MessageDialog.Type.YesOrNo);

            if (result == MessageDialog.Result.No)
            {
                return;
            }
            RecipeUpdate();
        }
        /// <summary>
        /// Only an explicit No cancels; RecipeUpdateObject then applies the last Find Offset
        /// result.
        /// </summary>
        private void PerformCmdRecipeUpdateObject(object obj)
        {
            MessageDialog.Result result = MessageDialog.Show(System.Windows.Application.Current.MainWindow, "Update Recipe",
                                                             "Update the object in the Recipe?",
                                                            MessageDialog.Type.YesOrNo);

            if (result == MessageDialog.Result.No)
            {
                return;
            }
            RecipeUpdateObject();
        }
        #region offset 계산을 위한 오브젝트 직경  raw data 저장 - offset calculation
        /// <summary>
        /// Builds a per-angle radial offset table from one or more images. For each image it finds
        /// 3600 edge points with zero shrink, takes their centroid, and compares each point's
        /// distance from it with a model distance from the first canvas arc (center objCenter,
        /// radius objDim, both in pixels). Offsets in mm are averaged over images and written with
        /// SaveOffsetToCsv.
        /// </summary>
        public void PerformCmdOffsetSave(object obj)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            DialogResult result = ofd.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK || 0 == ofd.FileNames.Length)
                return;

            MainPage mainpage = CommonHelper.GetMainPage();
            _ScannerCanvasUserCtrl = mainpage.ScannerCanvasCtrlTeaching;

            // Stays (1, 1), with objDim 0 and a search seed of (0, 0), if layer 0 holds no Arc.
            Point2f objCenter = new Point2f(1, 1);
            double objDim = 0.0;

            int centerX = 0;
            int centerY = 0;

            foreach (IDrawObject item in _ScannerCanvasUserCtrl.Model.Layers[0].Objects)
            {
                if (item is CoreUnit.Control.UserControl.Canvas.Arc)
                {
                    CoreUnit.Control.UserControl.Canvas.Arc arc = (CoreUnit.Control.UserControl.Canvas.Arc)item;
                    // objCenter and centerX/centerY below are the same canvas-to-pixel conversion,
                    // kept once as float and once truncated to int.
                    objCenter = new Point2f((float)(_ImageWidth / 2 + arc.Center.X * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000),
                                            (float)(_ImageHeight / 2 - arc.Center.Y * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000));

                    // Arc radius in pixels, e.g. 10 mm × 2 / 5 × 1000 = 4000.
                    objDim = arc.Radius * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000;

                    centerX = (int)((arc.Center.X * 1000 / _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageWidth / 2));
                    centerY = (int)((-arc.Center.Y * 1000 / _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageHeight / 2));
                    break; //첫 번째 Arc만 찾는다
                }
            }

            // Expected radius in pixels passed to FindEdge, derived from the Radius property
            // rather than from the arc.
            int iMaxPixelCount = (int)(Radius * _SystemParam.LensMagnification / _SystemParam.CameraPixelSize * 1000);

            int iOffsetCount = 0;
            // 3600 slots give one entry per 0.1°.
            double[] offsetAngle = new double[3600];
            double[] avgOffset = new double[3600];
            // _LoadImageMat is overwritten by each file; the displayed images and _ConvImageMat
            // are left alone.
            foreach (var file in ofd.FileNames)
            {
                _LoadImageMat = Cv2.ImRead(file, ImreadModes.Color);

                // The switch to Manual and back wraps only the FindEdge call; in Manual mode
                // nothing is switched.
                if (_SystemParam.OffsetType == eOffsetType.CSV)
                    _ObjGenerator.SetOffsetType("Manual");
                _ObjGenerator.FindEdge(_LoadImageMat, iMaxPixelCount, Margin, 3600, CVThreshold,
                    centerX, centerY, 0, 0, 0, 0,
                    DetectPointPercent, out Point[][] maxContour);
                if (_SystemParam.OffsetType == eOffsetType.CSV)
                    _ObjGenerator.SetOffsetType("CSV");

                // All or nothing: one file short of 3600 points stops the whole run and no table
                // is written.
                if (maxContour[0].Length != 3600)
                {
                    Log.E($"Failed to Find 3600 points in {file}", $"{nameof(PerformCmdOffsetSave)}");
                    MessageUtil.CreateAndShowMessageDialog("Error", $"Failed to Find 3600 points in {file}");
                    return;
                }

                // Centroid of the 3600 points, the origin for both the measured and the model
                // distances.
                Point2f contourCenter = _ObjGenerator.CalculateCentroid(maxContour[0]);

                // distAB: pixel distance between the edge centroid and the recipe arc center.
                double distAB = Math.Sqrt((contourCenter.X - objCenter.X) * (contourCenter.X - objCenter.X) 
                                   + (contourCenter.Y - objCenter.Y) * (contourCenter.Y - objCenter.Y));

                // theta is the displacement angle reduced to 0 – π/2 within its quadrant, measured
                // from the x axis in the first two branches and from the y axis in the last two,
                // on image coordinates (y downward). Coinciding centers reach the last branch with
                // 0 / 0.
                double theta = 0;
                if (objCenter.X > contourCenter.X && objCenter.Y >= contourCenter.Y)
                {
                    //1사분면
                    theta = Math.Atan((objCenter.Y - contourCenter.Y) / (objCenter.X - contourCenter.X));
                }
                else if (objCenter.X > contourCenter.X && objCenter.Y <= contourCenter.Y)
                {
                    //4사분면
                    theta = Math.Atan((-objCenter.Y + contourCenter.Y) / (objCenter.X - contourCenter.X));

                } else if (objCenter.X <= contourCenter.X && objCenter.Y < contourCenter.Y)
                {
                    //2사분면
                    theta = (Math.Atan((contourCenter.X - objCenter.X) / (contourCenter.Y - objCenter.Y)));

                } else
                {
                    //3사분면
                    theta = (Math.Atan((contourCenter.X - objCenter.X) / (objCenter.Y - contourCenter.Y)));
                }
                

                for (int i = 0; i < 3600; i++)
                {
                    // newTheta combines the slot angle with theta according to the quadrants of
                    // the edge point and of the arc center around the centroid. Math.Max(a − b, b
                    // − a) is |a − b|, used when both share a quadrant.
                    double newTheta = 0;
                    // Slot i stands for 0.1 × i degrees, e.g. i = 900 is 90°, π/2 rad.
                    double newangle= 0.1 * i * Math.PI / 180; //new angle
                    offsetAngle[i] = 0.1 * i;
                    //attached condition use cos theorem
                    if (maxContour[0][i].X > contourCenter.X && maxContour[0][i].Y >= contourCenter.Y)
                    {
                        //1사분면
                        if (objCenter.X > contourCenter.X && objCenter.Y >= contourCenter.Y)
                        {
                            ////1사분면
                            newTheta = Math.Max(newangle - theta, theta - newangle);
                        }
                        else if (objCenter.X > contourCenter.X && objCenter.Y <= contourCenter.Y)
                        {
                            //4사분면
                            newTheta = newangle + theta;
                        }
                        else if (objCenter.X <= contourCenter.X && objCenter.Y < contourCenter.Y)
                        {
                            //2사분면
                            newTheta = Math.PI / 2 + newangle + theta;
                            // A sum above π is mirrored to 2π − sum, e.g. 200° becomes 160°, so
                            // newTheta stays within 0 – π.
                            if (newTheta > Math.PI)
                                newTheta = 2 * Math.PI - newTheta;

                        }
                        else
                        {
                            //3사분면
                            newTheta = theta + Math.PI / 2 - newangle;
                        }
                    }
                    else if (maxContour[0][i].X > contourCenter.X && maxContour[0][i].Y <= contourCenter.Y)
                    {
                        //4사분면
                        if (objCenter.X > contourCenter.X && objCenter.Y >= contourCenter.Y)
                        {
                            ////1사분면
                            newTheta = newangle + theta;
                        }
                        else if (objCenter.X > contourCenter.X && objCenter.Y <= contourCenter.Y)
                        {
                            //4사분면
                            newTheta = Math.Max(newangle - theta, theta - newangle); 
                        }
                        else if (objCenter.X <= contourCenter.X && objCenter.Y < contourCenter.Y)
                        {
                            //2사분면
                            newTheta = theta + Math.PI / 2 - newangle;
                        }
                        else
                        {
                            //3사분면
                            newTheta = Math.PI / 2 + newangle + theta;
                            // Same fold to at most π as above.
                            if (newTheta > Math.PI)
                                newTheta = 2 * Math.PI - newTheta;

                        }
                    }
                    else if (maxContour[0][i].X <= contourCenter.X && maxContour[0][i].Y < contourCenter.Y)
                    {
                        //2사분면
                        if (objCenter.X > contourCenter.X && objCenter.Y >= contourCenter.Y)
                        {
                            ////1사분면
                            newTheta = Math.PI / 2 + newangle + theta;
                            // Same fold to at most π as above.
                            if (newTheta > Math.PI)
                                newTheta = 2 * Math.PI - newTheta;

                        }
                        else if (objCenter.X > contourCenter.X && objCenter.Y <= contourCenter.Y)
                        {
                            //4사분면
                            newTheta = newangle + Math.PI / 2 - theta;
                        }
                        else if (objCenter.X <= contourCenter.X && objCenter.Y < contourCenter.Y)
                        {
                            //2사분면
                            newTheta = Math.Max(newangle - theta, theta - newangle);
                        }
                        else
                        {
                            //3사분면
                            newTheta = Math.PI - newangle - theta;
                        }
                    }
                    else
                    {
                        //3사분면
                        if (objCenter.X > contourCenter.X && objCenter.Y >= contourCenter.Y)
                        {
                            ////1사분면
                            newTheta = newangle + Math.PI / 2 - theta;
                        }
                        else if (objCenter.X > contourCenter.X && objCenter.Y <= contourCenter.Y)
                        {
                            //4사분면
                            newTheta = Math.PI / 2 + newangle + theta;
                            // Same fold to at most π as above.
                            if (newTheta > Math.PI)
                                newTheta = 2 * Math.PI - newTheta;

                        }
                        else if (objCenter.X <= contourCenter.X && objCenter.Y < contourCenter.Y)
                        {
                            //2사분면
                            newTheta = Math.PI - newangle - theta;
                        }
                        else
                        {
                            //3사분면
                            newTheta = Math.Max(newangle - theta, theta - newangle);
                        }
                    }
                    

                    // distXY: measured distance of this edge point from the centroid.
                    double distXY = Math.Sqrt((maxContour[0][i].X - contourCenter.X) * (maxContour[0][i].X - contourCenter.X)
                                   + (maxContour[0][i].Y - contourCenter.Y) * (maxContour[0][i].Y - contourCenter.Y));
                    // Model distance in pixels: distAB·cos(newTheta) + √(distAB²·sin²(newTheta) +
                    // objDim²). With the centers coinciding (distAB 0) it reduces to objDim, e.g.
                    // 4000.
                    double distBC = (distAB * Math.Cos(newTheta))
                                    + Math.Sqrt((distAB * distAB) * Math.Sin(newTheta) * Math.Sin(newTheta)
                                      + (objDim) * (objDim));
                    // Measured minus model, in mm: 4010 − 4000 = 10 px × 5 / 2 / 1000 = 0.025 mm.
                    double offset = (distXY - distBC) * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;

                    // Running mean over images: 0.02 from the first and 0.04 from the second give
                    // (0.02 × 1 + 0.04) / 2 = 0.03.
                    avgOffset[i] = (avgOffset[i] * iOffsetCount + offset) / (iOffsetCount + 1);


                }
                // Counted after the slot loop, so the running mean weights every image equally.
                iOffsetCount++;
            }

            // Angle column 0.0 to 359.9 in degrees, offset column the averaged mm values.
            SaveOffsetToCsv(avgOffset, offsetAngle);
        }
        #endregion
        #region find MinContourForCenter
        /// <summary>
        /// Inverted binarization (pixels at or below threshold become 200, others 0) and two-level
        /// contour retrieval, then the contour with the smallest bounding width of at least 150 px
        /// is chosen; ties keep the first. If none is wide enough, index 0 is used.
        /// </summary>
        private OpenCvSharp.Point[][] FindMinContourForCenter(Mat oriImg , double threshold)
        {
            Mat gray = new Mat();
            Cv2.CvtColor(oriImg, gray, ColorConversionCodes.BGR2GRAY);

            // Thresholding 적용
            Mat binary = new Mat();
            Cv2.Threshold(gray, binary, threshold, 200, ThresholdTypes.BinaryInv);

            // 윤곽선 찾기
            OpenCvSharp.Point[][] contours;
            OpenCvSharp.HierarchyIndex[] hierarchy;
            Cv2.FindContours(binary, out contours, out hierarchy, RetrievalModes.CComp, ContourApproximationModes.ApproxSimple);

            int minWidthThreshold = 150;
            int minimumWidth = Int32.MaxValue;
            int minWidthIndex = 0;
            for (int i = 0; i < contours.Length; i++)
            {
                Rect boundingRect = Cv2.BoundingRect(contours[i]);
                if(boundingRect.Width < minWidthThreshold)
                {
                    continue;
                }
                if (minimumWidth > boundingRect.Width)
                {
                    minimumWidth = boundingRect.Width;
                    minWidthIndex = i;
                }


            }

            // Filling the chosen contour (thickness −1) on a blank mask and re-finding External
            // contours returns its outer boundary alone, without the holes CComp also reports.
            Mat diameterContourImage = Mat.Zeros(oriImg.Size(), MatType.CV_8UC1);
            Cv2.DrawContours(diameterContourImage, contours, minWidthIndex, Scalar.White, thickness: -1);

            OpenCvSharp.Point[][] newContours;
            Cv2.FindContours(diameterContourImage, out newContours, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            return newContours;
        }

        #endregion

        /// <summary>
        /// Hands every layer's object list to ReplaceRCCObject together with _DestDrawObjectList
        /// from the last generation, then refreshes the canvas and the tree view. Generate Object
        /// must have run first.
        /// </summary>
        private void RecipeUpdate()
        {
            MainPage mainpage = CommonHelper.GetMainPage();
            _ScannerCanvasUserCtrl = mainpage.ScannerCanvasCtrlTeaching;

            for (int i=0; i < _ScannerCanvasUserCtrl.Model.Layers.Length; ++i)
            {
                List<IDrawObject> objList = _ScannerCanvasUserCtrl.Model.Layers[i].Objects;
                _ObjGenerator.ReplaceRCCObject(objList,_DestDrawObjectList);
            }
            _ScannerCanvasUserCtrl.Update();
            mainpage.UpdateObjetsInTreeView();
        }

        /// <summary>
        /// Applies the last Find Offset result (_Offset_x/_Offset_y in mm, _Offset_t and
        /// _Obejct_Center) to every layer through ReplaceObject; before any Find Offset these hold
        /// their initial values.
        /// </summary>
        private void RecipeUpdateObject()
        {
            MainPage mainpage = CommonHelper.GetMainPage();
            _ScannerCanvasUserCtrl = mainpage.ScannerCanvasCtrlTeaching;

            for (int i = 0; i < _ScannerCanvasUserCtrl.Model.Layers.Length; ++i)
            {
                List<IDrawObject> objList = _ScannerCanvasUserCtrl.Model.Layers[i].Objects;
                _ObjGenerator.ReplaceObject(objList, _Offset_x, _Offset_y, _Offset_t, _Obejct_Center);
            }
            _ScannerCanvasUserCtrl.Update();
            mainpage.UpdateObjetsInTreeView();
        }


        /// <summary>
        /// Measures the part against the stored reference. FindOffset returns pixel offsets (Item1,
        /// Item2), theta (Item4), the point stored as _Obejct_Center (Item5, Item6), a second point
        /// (Item7, Item8.Item1) and a circle radius (Item8.Item2). Markers are drawn, the center is
        /// converted to mm about the image center with y up, and the display shows theta in
        /// degrees.
        /// </summary>
        private void PerformCmdFindObject(object obj)
        {
            _DetectImageMat = _ConvImageMat.Clone();
            _Stopwatch.Start();

            var result = _ObjGenerator.FindOffset(_ConvImageMat, CVThreshold, _Ref_x, _Ref_y, _Ref_t, out Point[][] maxContour, SelectedOption);

            int calc_x = result.Item1;
            int calc_y = result.Item2;
            double calc_t = result.Item4;
            int radius_x = result.Item5;
            int radius_y = result.Item6;
            int circle_x = result.Item7;
            int circle_y = result.Item8.Item1;
            double circle_radius = result.Item8.Item2;

            // An empty first contour ends the command with an error dialog; nothing is drawn or
            // stored.
            if (maxContour[0].Length== 0)
            {
                Log.E($"Failed to Find Objects", $"{nameof(PerformCmdFindObject)}");
                MessageUtil.CreateAndShowMessageDialog("Error", $"Failed to Find Objects");
                return;
            }

            // Contour 0 in yellow (BGR 0, 255, 255), 3 px wide.
            Cv2.DrawContours(_DetectImageMat, maxContour, 0, new OpenCvSharp.Scalar(0, 255, 255), 3);

            if (SelectedOption == "Vallerix")
            {
                Cv2.Circle(_DetectImageMat, new OpenCvSharp.Point(radius_x, radius_y), (int)circle_radius, new OpenCvSharp.Scalar(0, 255, 255), 3);
                // Vallerix uses a second contour; indexing maxContour[1] assumes FindOffset
                // returned at least two.
                Cv2.DrawContours(_DetectImageMat, maxContour, 1, new OpenCvSharp.Scalar(0, 255, 255), 3);

                // Green minimum-area rectangle around the second contour, drawn edge by edge; (i +
                // 1) % 4 closes it back to vertex 0.
                RotatedRect rect = Cv2.MinAreaRect(maxContour[1]);
                Point2f[] vertices = rect.Points();
                for (int i = 0; i < 4; i++)
                {
                    Cv2.Line(_DetectImageMat, (OpenCvSharp.Point)vertices[i], (OpenCvSharp.Point)vertices[(i + 1) % 4], new OpenCvSharp.Scalar(0, 255, 0), 2);
                }
                Cv2.Circle(_DetectImageMat, new OpenCvSharp.Point(radius_x, radius_y), 20, new OpenCvSharp.Scalar(0, 0, 255), -1);
                Cv2.Circle(_DetectImageMat, new OpenCvSharp.Point(circle_x, circle_y), 20, new OpenCvSharp.Scalar(0, 0, 255), -1);

                // Pixel to image-centred with y up: x 1200 in a 2000-wide image gives 200, y 300
                // in a 1000-high image gives 200; at 0.0025 mm/px both become 0.5 mm.
                radius_x -= _ConvImageMat.Width / 2;
                radius_y = _ConvImageMat.Height / 2 - radius_y;

                _Obejct_Center = new UnitPoint(radius_x * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification  / 1000,
                                                            radius_y * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000);

                // calc_x and calc_y are scaled directly, without the centering applied to the
                // center point.
                _Offset_x = calc_x * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;
                _Offset_y = calc_y * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;
                _Offset_t = calc_t;
            }
            else
            {
                
                // Options other than Vallerix draw a green line between the two returned points.
                Cv2.Line(_DetectImageMat, new OpenCvSharp.Point(radius_x, radius_y), new OpenCvSharp.Point(circle_x, circle_y), new OpenCvSharp.Scalar(0, 255, 0), 2);


                radius_x -= _ConvImageMat.Width / 2;
                radius_y = _ConvImageMat.Height / 2 - radius_y;

                _Obejct_Center = new UnitPoint(radius_x * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000,
                                                        radius_y * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000);

                _Offset_x = calc_x * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;
                _Offset_y = calc_y * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;
                _Offset_t = calc_t;

                // Only the non-Vallerix branch converts theta to radians; the Vallerix theta is
                // kept as returned, and the log and OffsetTh below treat both as radians.
                _Offset_t = _Offset_t * Math.PI / 180; //degree to radian
            }

			_Stopwatch.Stop();
			Log.I($"Elapsed Time : {(float)_Stopwatch.ElapsedMilliseconds}", $"{nameof(PerformCmdFindObject)}");
            // The log converts theta back to degrees for reading.
            Log.I($"Center Offset: ({(float)_Offset_x}(mm), {(float)_Offset_y}(mm)), Theta Offset: {(float)(_Offset_t * 180 / Math.PI)},", 
                  $"{nameof(PerformCmdFindObject)}");
            _Stopwatch.Reset();

            ResultImage = _DetectImageMat.ToBitmapSource();

            OffsetX = _Offset_x;
            OffsetY = _Offset_y;
            // OffsetTh shows degrees; _Offset_t keeps the stored value.
            OffsetTh = _Offset_t * 180 / Math.PI;
        }


        /// <summary>
        /// Finds the reference pose. For LFW the search seed is the first canvas arc center in
        /// pixels; other options reuse the last _Ref_x/_Ref_y, (0, 0) before any reference. The
        /// returned point becomes the new reference, and the display gets mm about the image center
        /// rounded to two decimals and theta in degrees.
        /// </summary>
        private void PerformCmdFindReference(object obj)
        {
            _DetectImageMat = _ConvImageMat.Clone();
            _Stopwatch.Start();

            if(SelectedOption == "LFW")
            {
                MainPage mainpage = CommonHelper.GetMainPage();
                _ScannerCanvasUserCtrl = mainpage.ScannerCanvasCtrlTeaching;

                foreach (IDrawObject item in _ScannerCanvasUserCtrl.Model.Layers[0].Objects)
                {
                    if (item is CoreUnit.Control.UserControl.Canvas.Arc)
                    {
                        CoreUnit.Control.UserControl.Canvas.Arc arc = (CoreUnit.Control.UserControl.Canvas.Arc)item;
                        _Ref_x = (int)((arc.Center.X * 1000 / _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageWidth / 2));
                        _Ref_y = (int)((-arc.Center.Y * 1000 / _SystemParam.CameraPixelSize * _SystemParam.LensMagnification + _ImageHeight / 2));
                        break; //첫 번째 Arc만 찾는다
                    }
                }
            }

            // Reference angle 0 is passed, so the returned angle is absolute for this image.
            var result = _ObjGenerator.FindOffset(_ConvImageMat, CVThreshold, _Ref_x, _Ref_y, 0, out Point[][] maxContour, SelectedOption);

            // Theta is read from Item3 here, while Find Offset reads Item4.
            double calc_t = result.Item3;
            int radius_x = result.Item5;
            int radius_y = result.Item6;
            int circle_x = result.Item7;
            int circle_y = result.Item8.Item1;
            double circle_radius = result.Item8.Item2;

            #region test example
            if (maxContour[0].Length == 0)
            {
                Log.E($"Failed to Find Objects", $"{nameof(PerformCmdFindReference)}");
                MessageUtil.CreateAndShowMessageDialog("Error", $"Failed to Find Objects");
                return;
            }

			_Stopwatch.Stop();
			Log.I($"Elapsed Time : {(float)_Stopwatch.ElapsedMilliseconds}", $"{nameof(PerformCmdFindReference)}");
			#endregion
			// Contour 0 in yellow (BGR 0, 255, 255), 3 px wide.
			Cv2.DrawContours(_DetectImageMat, maxContour, 0, new OpenCvSharp.Scalar(0, 255, 255), 3);

            if (SelectedOption == "Vallerix")
            {
                Cv2.Circle(_DetectImageMat, new OpenCvSharp.Point(radius_x, radius_y), (int)circle_radius, new OpenCvSharp.Scalar(0, 255, 255), 3);

                // Green minimum-area rectangle around the second contour; (i + 1) % 4 closes it
                // back to vertex 0.
                RotatedRect rect = Cv2.MinAreaRect(maxContour[1]);
                OpenCvSharp.Point2f[] vertices = rect.Points();
                for (int i = 0; i < 4; i++)
                {
                    Cv2.Line(_DetectImageMat, (OpenCvSharp.Point)vertices[i], (OpenCvSharp.Point)vertices[(i + 1) % 4], new OpenCvSharp.Scalar(0, 255, 0), 2);
                }
                Cv2.Circle(_DetectImageMat, new OpenCvSharp.Point(radius_x, radius_y), 20, new OpenCvSharp.Scalar(0, 0, 255), -1);
                Cv2.Circle(_DetectImageMat, new OpenCvSharp.Point(circle_x, circle_y), 20, new OpenCvSharp.Scalar(0, 0, 255), -1);
            }
            else
            {
                Cv2.Line(_DetectImageMat, new OpenCvSharp.Point(radius_x, radius_y), new OpenCvSharp.Point(circle_x, circle_y), new OpenCvSharp.Scalar(0, 255, 0), 2);
                // Non-Vallerix theta comes back in degrees and is stored in radians; Vallerix
                // keeps it as returned.
                calc_t = (calc_t) * Math.PI / 180; //degree to radian
            }
            // Stored before centering, so _Ref_x/_Ref_y stay in raw image pixels (y downward), the
            // form FindOffset receives and PerformCmdSystemParameterSave writes.
            _Ref_x = radius_x;
            _Ref_y = radius_y;
            _Ref_t = calc_t;

			// From here the values are only for the log and the display properties.
			radius_x -= _ConvImageMat.Width / 2;
            radius_y = _ConvImageMat.Height / 2 - radius_y;

            double tempx = radius_x * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;
            double tempy = radius_y * _SystemParam.CameraPixelSize / _SystemParam.LensMagnification / 1000;
            double tempt = calc_t * 180 / Math.PI;
            Log.I($"Center: ({System.Math.Round(tempx, 2)}(mm), {System.Math.Round(tempy, 2)}(mm)), Theta: {tempt},", 
                  $"{nameof(PerformCmdFindReference)}");
            _Stopwatch.Reset();

            ResultImage = _DetectImageMat.ToBitmapSource();
            ReferenceX = System.Math.Round(tempx, 2);
            ReferenceY = System.Math.Round(tempy, 2);
            ReferenceTh = tempt;
        }
        #region check RCC Arc in Recipe
        /// <summary>
        /// Searches only layer 0 for the first Arc flagged RCCArc; it becomes the generator's base
        /// arc and sets the drawing direction. Unflagged arcs are skipped, unlike the seed lookups
        /// elsewhere that take the first Arc of any kind. No match shows a message and returns
        /// false.
        /// </summary>
        private bool GetArcInfoFromRecipe()
        {
            MainPage mainpage = CommonHelper.GetMainPage();
            _ScannerCanvasUserCtrl = mainpage.ScannerCanvasCtrlTeaching;

            foreach (IDrawObject item in _ScannerCanvasUserCtrl.Model.Layers[0].Objects)
            {
                if (item is CoreUnit.Control.UserControl.Canvas.Arc)
                {
                    CoreUnit.Control.UserControl.Canvas.Arc arc = (CoreUnit.Control.UserControl.Canvas.Arc)item;
                    if (arc.RCCArc)
                    {
                        _ObjGenerator.SetBaseArc(arc);
                        _Draw_direction = arc.Direction;
                        return true;
                    }
                }
            }
            MessageUtil.CreateAndShowMessageDialog("Check the recipe.", "RCC Arc Unit is not in Recipe.");
            return false;
        }
        #endregion

        /// <summary>
        /// After a Yes, creates a progress dialog and starts the manual RCC sequence on the first
        /// FOV with the RCC display type; completion goes to the OnCompleted overload that takes a
        /// SequenceActionResult.
        /// </summary>
        private void PerformCmdFlyingSeqStart(object obj)
        {
            MessageDialog.Result result = MessageDialog.Show(System.Windows.Application.Current.MainWindow, "Scanner Scout",
                                                 "Start RCC Sequence?",
                                                MessageDialog.Type.YesOrNo);

            if (result == MessageDialog.Result.No)
            {
                return;
            }

            _SequenceDialog = new SequenceDialog("RCC Sequence is running...") { Owner = System.Windows.Application.Current.MainWindow };

            // Starts only when both automatic sequences and the manual sequence are idle;
            // otherwise it only logs, and the dialog built above is never shown. Nothing in the
            // module sets the two automatic sequences, so an absent one counts as idle.
            if((_AutoRunSMWSeq_Scout?.RunState ?? Aurora.Api.SequenceRunState.Idle) == Aurora.Api.SequenceRunState.Idle && (_AutoRunSMWSeq_wo_Scout?.RunState ?? Aurora.Api.SequenceRunState.Idle) == Aurora.Api.SequenceRunState.Idle  && _ManualRunRCC.RunState == Aurora.Api.SequenceRunState.Idle)
            {
                _SequenceDialog.Show();
                _ManualRunRCC.Start(new ScoutSeqParams(VisionRecipeManager.GetFovInfos()[0], eDisplayType.RCC), OnCompleted, true);

                Log.I("SMW_RCC Manual Run Start",$"{nameof(PerformCmdFlyingSeqStart)}");
            }
            else
            {
                Log.I("Check AutoRunSeq or ManualRunSeq Run State", $"{nameof(PerformCmdFlyingSeqStart)}");
             
            }

        }
        /// <summary>
        /// Queues the UI work on the dispatcher, so it runs on the UI thread whichever thread
        /// reports completion. The dialog is closed only if one was created, and "Complete." is
        /// shown whatever the result holds.
        /// </summary>
        private void OnCompleted(Aurora.Api.SequenceActionResult result)
        {

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (_SequenceDialog != null)
                {
                    _SequenceDialog.Close();
                }

                MessageDialog.Show(System.Windows.Application.Current.MainWindow, "Sequence",
                                                     $"Complete.",
                                                    MessageDialog.Type.Default);
            });
        }
        #region manual run
        private void PerformCmdFlyingSeqRun(object obj)
        {
            object  runRCC = _ManualRunRCC.SearchContext("RCCRunCmd");
            runRCC = true;
        }
        #endregion
        /// <summary>
        /// Stops the manual sequence, then on the UI thread closes the progress dialog if any and
        /// reports the stop.
        /// </summary>
        private void PerformCmdFlyingSeqStop(object obj)
        {  

                _ManualRunRCC.Stop();
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (_SequenceDialog != null)
                    {
                        _SequenceDialog.Close();
                    }
                    MessageDialog.Show(System.Windows.Application.Current.MainWindow, "Sequence", $"Stop.", MessageDialog.Type.Default);
                }); 
        }

        private void OnCompleted(int result)
        {
            MessageDialog.Show(System.Windows.Application.Current.MainWindow, "Sequence",
                             $"Complete.",
                            MessageDialog.Type.Default);
        }
		#region update manual run result
		/// <summary>
		/// Handles the manual sequence's result event on the UI thread. An UpdateManualRunResult
		/// payload replaces the working image and the path list, so later detection and drawing
		/// commands use the sequence's image; any other payload just redraws the current path.
		/// Exceptions are caught and discarded, leaving ResultImage as it was.
		/// </summary>
		private void OnUpdateManualRunResult(EventMessage obj)
		{
			try
			{
				UpdateManualRunResult manualRunResult = obj.Param as UpdateManualRunResult;

				if (manualRunResult != null)
				{
					_ConvImageMat = manualRunResult.ResultImage;
					_PathList = manualRunResult.PathItemList;
				}

				// Runs even when the payload was not an UpdateManualRunResult; with no path list
				// yet DrawObject returns without drawing.
				DrawObject();
			}
			catch (Exception)
			{

			}

		}
		#endregion
	}
}
