/*
 * Registers a DefaultMotion for each sub-system of each unit in the vision recipe when
 * constructed, so align motion is keyed by sub-system rather than by FOV.
 */
using VisionCommon;

namespace WeldingCommon.Vision.Device
{
    public class AlignMotionManager : MotionManager<SubSysInfo>
    {
        public AlignMotionManager()
        {
            SetMotions();
        }

        //Alignd단위는 SubSyst단위
        private void SetMotions()
        {
            foreach (eUnitId unitId in VisionRecipeManager.GetUnitIds())
            {
                foreach (SubSysInfo sub in VisionRecipeManager.GetSubSysInfos(unitId))
                {
                    SetMotion(sub, new DefaultMotion());
                }
            }
        }
    }
}
