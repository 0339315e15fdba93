// Stand-in for CoreUnit's canvas group (CoreUnit.Control.UserControl.Canvas.Group): draw objects kept together.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CoreUnit.Control.UserControl.Canvas
{
    public partial class Group : IDrawObject
    {
        public List<IDrawObject> SubObjects { get; set; } = new List<IDrawObject>();
        public int No { get; set; }
        public bool Enabled { get; set; } = true;
        public int ScannerParamNo { get; set; }
        public int ScannerParamID { get => ScannerParamNo + 1; set => ScannerParamNo = value - 1; }

        public PointF PF1 => SubObjects.Count > 0 ? SubObjects[0].PF1 : PointF.Empty;
        public PointF PF2 => SubObjects.Count > 0 ? SubObjects[SubObjects.Count - 1].PF2 : PointF.Empty;

        // Deep copy: the clone's sub-objects are clones too.
        public IDrawObject Clone()
        {
            var g = (Group)MemberwiseClone();
            g.SubObjects = SubObjects.Select(o => o.Clone()).ToList();
            return g;
        }

        public void Move(UnitPoint offset)
        {
            foreach (var o in SubObjects) o.Move(offset);
        }

        public void Rotate(float angle, UnitPoint center)
        {
            foreach (var o in SubObjects) o.Rotate(angle, center);
        }
    }
}
