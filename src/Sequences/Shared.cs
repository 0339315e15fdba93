/*
 * Two data holders. UpdateDataGridItem carries an index and X and Y values set through its
 * constructor but still settable, while ScoutSeqParams pairs a FovInfo with an eDisplayType in
 * get-only properties fixed at construction.
 */
using VisionCommon;

namespace WeldingCommon.Sequences
{
    public class UpdateDataGridItem
    {
        public int Upositionindex { get; set; }
        public int UVisionX { get; set; }
        public int UVisionY { get; set; }

        public UpdateDataGridItem(int upositionindex, int uVisionX, int uVisionY)
        {
            Upositionindex = upositionindex;
            UVisionX = uVisionX;
            UVisionY = uVisionY;
        }
    }

    public class ScoutSeqParams
    {
        public FovInfo FovInfo { get; }
        public eDisplayType DisplayType { get; }
        public ScoutSeqParams(FovInfo fovInfo, eDisplayType displayType)
        {
            FovInfo = fovInfo;
            DisplayType = displayType;
        }
    }
}
