// Stand-in for CoreUnit's scanner canvas control (CoreUnit.Scanner.UserControl.ScannerCanvas): only its table of
// scanner (weld) parameters, which draw objects point at by ScannerParamNo, and the parameter fields read.
using System.Linq;

namespace CoreUnit.Scanner.UserControl.ScannerCanvas
{
    public partial class ScannerCanvasUserCtrl
    {
        public static ScannerParam[] ScannerParams { get; set; } = Enumerable.Range(0, 128).Select(i => new ScannerParam()).ToArray();
    }

    public partial class ScannerParam
    {
        public double ArcRampingInterval { get; set; }
        public double RampingStartDist { get; set; }
        public double RampingEndDist { get; set; }
        public double RampingStartPower { get; set; }
        public double RampingEndPower { get; set; }
        public bool WobbelEnable { get; set; }
        public bool SnowManEnable { get; set; }
    }
}
