/*
 * When constructed, gives each FOV in the vision recipe a DefaultPositionAdapter, keyed by that
 * FovInfo.
 */
using VisionCommon;

namespace WeldingCommon.Vision.Device
{
    public class EquipPositionManager : PositionManager<FovInfo>
    {
        public EquipPositionManager()
        {
            SetAdapters();
        }

        private void SetAdapters()
        {
            foreach (FovInfo fovInfo in VisionRecipeManager.GetFovInfos())
            {
                SetAdapter(fovInfo, new DefaultPositionAdapter());
            }
        }
    }
}
