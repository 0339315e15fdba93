using VisionCommon;

namespace WeldingCommon.Vision.Device
{
    /// <summary>
    /// SeqMangerGroup에 속하는 MachineSeqManager는 Sequence 이벤트를 처리
    /// 설비에 맞게 SeqManager를 상속받아 구현
    /// 각 설비의 Default Adapter는 SeqManager에 구현되어 있음.
    /// default adapter를 변경하고 싶을 경우 SetAdapter추가해준다.
    /// </summary>
    public class EquipSeqManager : MachineSeqManager
    {
        public EquipSeqManager()
        {
            SetAdapters();
        }

        private void SetAdapters()
        {
            foreach (eUnitId unitId in VisionRecipeManager.GetUnitIds())
            {
                foreach (SubSysInfo subSysInfo in VisionRecipeManager.GetSubSysInfos(unitId))
                {
                    // Every sub-system of every unit gets its own PreAlignSeqAdapter.
                    SetAdapter(subSysInfo, new PreAlignSeqAdapter());
                }
            }

            // BOTTOM_CAM1 then gets MainAlignSeqAdapter in place of its pre-align adapter.
            SubSysInfo mainAlignInfo = VisionRecipeManager.GetSubSysInfo(eUnitId.BOTTOM, eSubSysId.BOTTOM_CAM1);
            SetAdapter(mainAlignInfo, new MainAlignSeqAdapter());
        }
    }
}
