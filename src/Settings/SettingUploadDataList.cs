using Aurora.Api;
using WeldingCommon.Data;
using WeldingCommon.Utils;

namespace WeldingCommon.Settings
{
    /// <summary>
    /// PC 내부 데이터리스트 관리; PLC Report 용 Upload 목록.
    /// </summary>
    public class SettingUploadDataList : ISettingItem
    {
        private const int UploadItemMax = 30;
        public PLCReportData[] PlcUploadList { get; set; }

        /// <summary>
        /// 생성자.
        /// </summary>
        public SettingUploadDataList()
        {
            // The size is fixed at UploadItemMax (30), and every slot is filled, so nothing in the
            // list is null.
            PlcUploadList = new PLCReportData[UploadItemMax];
            for (int i = 0; i < UploadItemMax; i++)
            {
                PlcUploadList[i] = new PLCReportData("");
            }
        }
    }
}
