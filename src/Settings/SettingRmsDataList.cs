/*
 * Settings item for RMS recipe handling: a fixed-size upload list plus two switches, one shown
 * read-only, for local recipe saving and for ignoring RMS recipe change requests.
 */
using Aurora.Api;
using WeldingCommon.Data;

namespace WeldingCommon.Settings
{
    /// <summary>
    /// PC 내부 RMS DataList 관리.
    /// </summary>
    public class SettingRmsDataList : ISettingItem
    {
        public PLCReportData[] UploadList { get; set; }
        [System.ComponentModel.Category("RMS")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.DisplayName("Local PC에서 레시피를 저장을 할 수 있도록 함")]
        public bool LocalRecipeChangeEnable { get; set; } = true;
        [System.ComponentModel.Category("RMS")]
        [System.ComponentModel.DisplayName("RMS 레시피 변경 요청을 무시하는 기능. \n기능을 사용해서 Auto를 진행 할 경우, \n현재 ActivatedRecipe와 동일하게 RMS 데이터 셋팅을 하세요")]
        public bool IgnoreRMS { get; set; } = true;
        /// <summary>
        /// Fills all 50 slots with empty-named entries, so no element of UploadList is null after
        /// construction.
        /// </summary>
        public SettingRmsDataList()
        {
            UploadList = new PLCReportData[50];
            for (int i = 0; i < 50; i++)
            {
                UploadList[i] = new PLCReportData("");
            }
        }
    }
}
