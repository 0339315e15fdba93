// Stand-in for CoreUnit's scanner canvas model (CoreUnit.Scanner.UserControl.ScannerCanvas.CanvasModel), what the
// screens read of it: its layers, the first being the active layer whose objects the canvas holds.
namespace CoreUnit.Scanner.UserControl.ScannerCanvas
{
    public partial class CanvasModel
    {
        public CanvasLayer[] Layers => new[] { ActiveLayer };
    }
}
