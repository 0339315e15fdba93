using System.Collections.Generic;
using CoreUnit.Control.UserControl.Canvas;
using CoreUnit.Scanner.UserControl.ScannerCanvas;

namespace DB.Recipe
{
    /// <summary>
    /// What a teaching recipe holds: the welding objects of each canvas layer and the scanner
    /// parameter table they point at by ScannerParamNo.
    /// </summary>
    public class RecipeWeldingLines
    {
        public List<List<IDrawObject>> Layers { get; set; } = new List<List<IDrawObject>>();

        public List<ScannerParam> ScanParams { get; set; } = new List<ScannerParam>();

        public IList<ScannerParam> ReadOnlyScanParams => ScanParams.AsReadOnly();
    }
}
