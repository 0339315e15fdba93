/*
 * Machine pattern factory whose list of machine pattern types is empty. As a result,
 * IsActivatedPattern is false for every type, and both GetPattern and GetWindow return null for
 * any pattern info.
 */
using VisionCommon;
using System.Collections.Generic;
using System.Windows;

namespace WeldingCommon.Vision.Device
{
    /// <summary>
    /// DLL PM/WP/ATT PatternManager 설비 디바이스팩토리
    /// </summary>
    public class PatternManager : IMachinePattern
    {
        public List<ePatternType> GetMachinePatternTypes()
        {
            return new List<ePatternType>();
        }

        private bool IsActivatedPattern(ePatternType patternType)
        {
            // A linear scan of a list that is built new on each call; a type counts as activated
            // only if GetMachinePatternTypes contains it.
            foreach (ePatternType curId in GetMachinePatternTypes())
            {
                if (curId == patternType)
                    return true;
            }

            return false;
        }

        public IPatternFinder GetPattern(PatternInfo patternInfo)
        {
            if(IsActivatedPattern(patternInfo.PatternType))
            {
            }

            return null;
        }

        public Window GetWindow(PatternAgentBase patternAgent, PatternInfo patternInfo, object cameraDisplay, FovInfo fovInfo)
        {
            if (IsActivatedPattern(patternInfo.PatternType))
            {
            }

            return null;
        }
    }
}
