/*
 * Holds the system-wide settings as one plain object that implements Aurora.Api.ISettingItem: it
 * has only auto-properties, with no methods or logic of its own. Each property carries
 * PropertyTools attributes. Browsable decides whether a property-grid editor shows it, ReadOnly
 * decides whether it can be edited there, and Category and DisplayName decide the group and label
 * it appears under. Values without an initializer start at their type's default: zero, the first
 * enum member, or null for strings. All others take the literal shown when an instance is
 * constructed. Any component holding the instance shares one mutable set of values, and nothing
 * here validates ranges or checks that paired values are consistent.
 */
using CoreUnit.Common.LogUnit;
using CoreUnit.Common.UtilUnit;
using PropertyTools.DataAnnotations;
using System;
using System.Drawing;

namespace WeldingCommon.Settings
{

    /// <summary>
    /// Every property is public get/set, so the ReadOnly(true) marks only stop grid editing; code
    /// that holds the instance can still overwrite counters, timestamps and calculated sizes.
    /// </summary>
    public class SystemParameter : Aurora.Api.ISettingItem
    {
        /// <summary>
        /// Hidden from the grid and read-only there, so only code assigns it; with no initializer
        /// it starts as DateTime.MinValue.
        /// </summary>
        [Browsable(false), ReadOnly(true), Category("Product"), DisplayName("LastProductTime")]
        public DateTime LastProductTime { get; set; }


        /// <summary>
        /// SequenceType and ScoutType are shown and editable. The RTC board and laser types below
        /// are hidden, so they can be changed only outside the grid.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("System"), DisplayName("SequenceType")]
        public eSequenceType SequenceType { get; set; }

        [Browsable(true), ReadOnly(false), Category("System"), DisplayName("ScoutType")]
        public eScoutType ScoutType { get; set; }

        [Browsable(false), ReadOnly(false), Category("System"), DisplayName("RTCBoardType")]
        public eRTCBoardType RTCBoardType { get; set; }
        [Browsable(false), ReadOnly(false), Category("System"), DisplayName("LaserType")]
        public eLaserType LaserType { get; set; }

        /// <summary>
        /// The four CVShrinkPixel values share one category and are labelled (1) to (4) so they
        /// sort together; all start at 0 because none has an initializer.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVShrinkPixel(1)")]
        public int CVShrinkPixel { get; set; }

        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVShrinkPixel(2)")]
        public int CVShrinkPixel2 { get; set; }
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVShrinkPixel(3)")]
        public int CVShrinkPixel3 { get; set; }
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVShrinkPixel(4)")]
        public int CVShrinkPixel4 { get; set; }

        /// <summary>
        /// The trailing comma inside the attribute list is legal C# and has no effect.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVThreshold"),]
        public double CVThreshold { get; set; } = 37;

        /// <summary>
        /// OffsetType starts at eOffsetType.manual, so OffsetCSVFile is left null by default.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("OffsetType")]
        public eOffsetType OffsetType { get; set; } = eOffsetType.manual;

        /// <summary>
        /// InputFilePath makes the grid offer a file-open picker for this string; with no
        /// initializer it is null until set.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("OffsetCSVFile"), InputFilePath]
        public string OffsetCSVFile { get; set; }


        /// <summary>
        /// The morphology iteration count (23) and mask size (5) are hidden, so their defaults hold
        /// unless they are changed outside the grid.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVMorpIterations")]
        public int CVMorpIterations { get; set; } = 23;
        [Browsable(false), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("CVMorpMaskSize")]
        public int CVMorpMaskSize { get; set; } = 5;
        /// <summary>
        /// Radius, Margin, PointNum, DetectPointPercent and the reference pose have no
        /// initializers, so a new instance has every one of them at 0.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("Radius")]
        public double Radius { get; set; }
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("Margin")]
        public int Margin { get; set; }
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("PointNum")]

        public int PointNum { get; set; }
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("DetectPointPercent")]
        public double DetectPointPercent { get; set; }
        /// <summary>
        /// ReferenceX and ReferenceY are integers, while ReferenceTh is a double, so only the angle
        /// can hold a fractional value.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("Reference X")]
        public int ReferenceX { get; set; }

        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("Reference Y")]
        public int ReferenceY { get; set; }

        [Browsable(true), ReadOnly(false), Category("RCC Edge Parameter"), DisplayName("Reference Theta")]
        public double ReferenceTh { get; set; }

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("ObjectGenType")]
        public eObjectGenType ObjectGenType { get; set; }

        /// <summary>
        /// The GenObject values below use a type prefix in the code name (d, n, f) that the
        /// DisplayName drops, so the grid label and the property name differ.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("ObjectNumber")]
        public int ObjectNumber { get; set; } = 10;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("MergeDist")]
        public double dMergeDist { get; set; } = 10;

        /// <summary>
        /// These three tolerances are uint, so the grid cannot accept a negative value for them.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("MaxArcRadius")]
        public uint nMaxArcRadius { get; set; } = 1000;    //sagitta distance

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("LineTolerance")]
        public uint nLineTolerance { get; set; } = 10;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("ArcTolerance")]
        public uint nArcTolerance { get; set; } = 10;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("LineDefualtWidth")]
        public float fLineDefualtWidth { get; set; } = 10;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawingImageCenterOffsetX")]
        public double DrawingImageCenterOffsetX { get; set; } = 0;

        /// <summary>
        /// Only the X offset is Browsable; the Y offset is hidden, so the grid can edit the drawing
        /// centre in X alone.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawingImageCenterOffsetY")]
        public double DrawingImageCenterOffsetY { get; set; } = 0;

        /// <summary>
        /// The hidden inner/outer circle sizes default to 21 and 25, the same numbers as
        /// DrawObjectDistanceMin and DrawObjectDistanceMax below; they are separate properties, so
        /// changing one pair does not change the other.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("CVInnerCircleSize")]
        public double CVInnerCircleSize { get; set; } = 21;

        [Browsable(false), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("CVOuterCircleSize")]
        public double CVOuterCircleSize { get; set; } = 25;

        /// <summary>
        /// Min (21) and Max (25) form a range only by convention; nothing enforces Min ≤ Max.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawObjectDistanceMin")]
        public double DrawObjectDistanceMin { get; set; } = 21;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawObjectDistanceMax")]
        public double DrawObjectDistanceMax { get; set; } = 25;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawObjectDistanceRange")]
        public double DrawObjectDistanceRange { get; set; } = 0.5;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawObjectLengthSumDiffRange")]
        public double DrawObjectLengthSumDiffRange { get; set; } = 3;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("DrawObjectArcLengthMax")]
        public double DrawObjectArcLengthMax { get; set; } = 40;

        [Browsable(true), ReadOnly(false), Category("RCC GenObject Parameter"), DisplayName("CenterXYDiffRange")]
        public double DrawObjectCenterXYDiffRange { get; set; } = 0.5;

        /// <summary>
        /// The camera pixel size and lens magnification are independent editable doubles; any
        /// pixel-to-length scale built from them is computed elsewhere.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Camera"), DisplayName("CameraPixelSize")]
        public double CameraPixelSize { get; set; } = 6.9;

        [Browsable(true), ReadOnly(false), Category("Camera"), DisplayName("LensMagnification")]
        public double LensMagnification { get; set; } = 0.3461;

        [Browsable(false), ReadOnly(false), Category("Log"), DisplayName("LogLevel")]
        public eLogLevel LogLevel { get; set; } = eLogLevel.Info;

        /// <summary>
        /// Both calibration file paths default to a single space rather than empty or null.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("Calibration"), DisplayName("PowerCalibrationCenterBeamCSVFile"), InputFilePath]
        public string PowerCalibrationCenterBeamCSVFile { get; set; } = " ";

        [Browsable(false), ReadOnly(false), Category("Calibration"), DisplayName("PowerCalibrationCenterBeamCSVFile"), InputFilePath]
        public string PowerCalibrationRingBeamCSVFile { get; set; } = " ";

        /// <summary>
        /// The label gives the unit as seconds; the default of 120 is two minutes.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Weld"), DisplayName("WeldLinesTaskTimeOut[sec]")]
        public int WeldLinesTaskTimeOut { get; set; } = 120;

        /// <summary>
        /// The production counters are uint and start at 0; they are shown but not editable in the
        /// grid, so they change only from code.
        /// </summary>
        [Browsable(true), ReadOnly(true), Category("Product"), DisplayName("TotalProductCount")]
        public uint TotalProductCount { get; set; } = 0;

        [Browsable(true), ReadOnly(true), Category("Product"), DisplayName("TodayProductCount")]
        public uint TodayProductCount { get; set; } = 0;


        /// <summary>
        /// The default recipe path is an absolute path on the D: drive, so on a machine without
        /// that file the value stays as given until edited.
        /// </summary>
        [InputFilePath, Browsable(true), ReadOnly(false), Category("System"), DisplayName("WorkRecipeFile")]
        public string WorkRecipeFile { get; set; } = @"D:\TELVINIXConfig\TELVINIX_PrismaticScanner\_config_recipe\recipe#1\TeachingEditor.json";

        /// <summary>
        /// Hidden language selection for the teaching view, starting at eLanguage.En.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("System"), DisplayName("LanguageType(Teaching)")]
        public eLanguage LanguageType { get; set; } = eLanguage.En;

        [Browsable(false), ReadOnly(false), Category("System"), DisplayName("LogOnUserAccount")]
        public string LogOnUserAccount { get; set; } = "PRI";


        //Canvas
        [Browsable(false), ReadOnly(false), Category("Scout"), DisplayName("CanvasBackgroundSize")]
        public double CanvasBackgroundSize { get; set; } = 120;
        /// <summary>
        /// The canvas colours are System.Drawing.Color values; the background and grid both default
        /// to White and the field to Gray.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("CanvasBackgroundColor")]
        public Color CanvasBackgroundColor { get; set; } = Color.White;

        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("CanvasFieldColor")]
        public Color CanvasFieldColor { get; set; } = Color.Gray;

        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("CanvasGridColor")]
        public Color CanvasGridColor { get; set; } = Color.White;

        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("CanvasGridSpace")]
        public double CanvasGridSpace { get; set; } = 10;

        /// <summary>
        /// The zoom bounds 0.1 and 10 give a hundredfold span; as with the other ranges, nothing
        /// checks that Min stays below Max.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("CanvasZoomMin")]
        public double CanvasZoomMin { get; set; } = 0.1;

        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("CanvasZoomMax")]
        public double CanvasZoomMax { get; set; } = 10;

        [Browsable(false), ReadOnly(false), Category("Scout"), DisplayName("Canvas Image Resolution Ratio")]
        public double CanvasImageResolutionRatio { get; set; } = 1;   //상대계산값이라 의미없어짐(1로 고정, 변경금지)

        /// <summary>
        /// The initial and real scan-field sizes are separate TELVINIXSizeF objects, each built as
        /// 50 by 50 by its own initializer.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Scout"), DisplayName("Scan Field Size(Init)")]
        public TELVINIXSizeF ScoutField { get; set; } = new TELVINIXSizeF(50, 50);

        /// <summary>
        /// Hidden and grid-read-only, so only code writes the calculated field size.
        /// </summary>
        [Browsable(false), ReadOnly(true), Category("Scout"), DisplayName("Scan Field Size(Real)")]
        public TELVINIXSizeF ScoutFieldCal { get; set; } = new TELVINIXSizeF(50, 50);

        /// <summary>
        /// Hidden switch that starts enabled.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("Scout"), DisplayName("EnableCanvasFieldImage")]
        public bool EnableCanvasFieldImage { get; set; } = true;

        /// <summary>
        /// The grid and colour switches are hidden and start enabled, so the canvas draws both
        /// unless code turns them off.
        /// </summary>
        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("Canvas 격자 유무")]
        public bool EnableCanvasGrid { get; set; } = true;

        [Browsable(false), ReadOnly(false), Category("Canvas"), DisplayName("EnableCanvasColor")]
        public bool EnableCanvasColor { get; set; } = true;

        /// <summary>
        /// Default scout image path on the D: drive, chosen through a file picker because of
        /// InputFilePath.
        /// </summary>
        [InputFilePath, Browsable(true), ReadOnly(false), Category("Scout"), DisplayName("ScoutImage File")]
        public string ScannerFieldImageFile { get; set; } = @"D:\TELVINIXConfig\TELVINIX_PrismaticScanner\_vision\FieldScanImage\Default\DefaultFieldScanImage.Jpeg";

        /// <summary>
        /// The grid shows this as ScoutJumpSpeed although the code name is FieldScanJumpSpeed;
        /// search by the code name when tracing its uses.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Scout"), DisplayName("ScoutJumpSpeed")]
        public double FieldScanJumpSpeed { get; set; } = 4000;

        /// <summary>
        /// Unsigned, so the delay cannot be set below 0; it defaults to 500.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Scout"), DisplayName("ScoutJumpDelay")]
        public uint ScoutJumpDelay { get; set; } = 500;

        /// <summary>
        /// Initial camera exposure delay before laser when taking background capture. "1" reccomended in ideal conditions. 
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Scout"), DisplayName("CameraExposureDelay")]
        public uint CameraExposureDelay { get; set; } = 5;

        /// <summary>
        /// The OK and NG counters are separate uint values shown read-only. Code increments them,
        /// and a uint rolls over past 4294967295 unless code checks for it.
        /// </summary>
        [Browsable(true), ReadOnly(true), Category("LBAD"), DisplayName("LBAD_Count_OK")]
        public uint LBAD_Count_OK { get; set; } = 0;

        [Browsable(true), ReadOnly(true), Category("LBAD"), DisplayName("LBAD_Count_NG")]
        public uint LBAD_Count_NG { get; set; } = 0;

        /// <summary>
        /// Both cell-centre offsets start at 0 and are edited directly in the grid.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("CellPosMeasure"), DisplayName("CellCenterOffsetX")]
        public double CellPosMeasureCenterOffsetX { get; set; } = 0;

        [Browsable(true), ReadOnly(false), Category("CellPosMeasure"), DisplayName("CellCenterOffsetY")]
        public double CellPosMeasureCenterOffsetY { get; set; } = 0;

        /// <summary>
        /// Carries no Browsable attribute, so the grid's default visibility applies; it starts as
        /// false.
        /// </summary>
        [Category("Transfer"), ReadOnly(false), DisplayName("ByPassMode")]
        public bool ByPassMode { get; set; } = false;

        /// <summary>
        /// The three folder paths below use InputFilePath like the file settings, so the grid
        /// offers the same file picker; each defaults to a fixed location on the D: drive.
        /// </summary>
        [Browsable(true), ReadOnly(false), Category("Cell History"), DisplayName("Cell History Folder Path"), InputFilePath]
        public string CellHistoryFolderPath { get; set; } = @"D:\TELVINIXConfig\CellHistory";

        [Browsable(true), ReadOnly(false), Category("Recipe Change History"), DisplayName("Recipe Change History Folder Path"), InputFilePath]
        public string RecipeHistoryFolderPath { get; set; } = @"D:\TELVINIXConfig\RecipeHistory";

        [Browsable(true), ReadOnly(false), Category("Resource"), DisplayName("Resource Folder Path"), InputFilePath]
        public string ResourceFolderPath { get; set; } = @"D:\TELVINIXConfig\TELVINIX_PrismaticGun\External\Resource";

    }
}
