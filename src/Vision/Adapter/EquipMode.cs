/*
 * Answers mode questions for the vision layer from the equipment info, reading
 * EquipmentInfoManager.EquipmentInfo again on each call so the next query sees a mode change. The
 * sequence checks compare against DryRun and Transfer. IsNotDryrunAndTransferMode is the negation
 * of IsDryrunOrTransferMode, so it is true for any other sequence mode.
 */
using Aurora.Api;
using VisionCommon;

namespace WeldingCommon.Vision.Adapter
{
    /// <summary>
    /// 설비 컨셉에 맞게 각 함수를 구현해줌
    /// </summary>
    public class EquipMode : IEquipMode
    {
        public bool IsSimulMode()
        {
            EquipmentInfo equipInfo = EquipmentInfoManager.EquipmentInfo;
            return equipInfo.SimulationMode;
        }

        public bool IsDryrunOrTransferMode()
        {
            EquipmentInfo equipInfo = EquipmentInfoManager.EquipmentInfo;
            return equipInfo.SequenceMode.Equals(SequenceMode.DryRun) || equipInfo.SequenceMode.Equals(SequenceMode.Transfer);
        }

        public bool IsNotDryrunAndTransferMode()
        {
            return !IsDryrunOrTransferMode();
        }

        public bool IsDryrunMode()
        {
            EquipmentInfo equipInfo = EquipmentInfoManager.EquipmentInfo;
            return equipInfo.SequenceMode.Equals(SequenceMode.DryRun);
        }

        public bool IsTransferMode()
        {
            EquipmentInfo equipInfo = EquipmentInfoManager.EquipmentInfo;
            return equipInfo.SequenceMode.Equals(SequenceMode.Transfer);
        }
    }
}
