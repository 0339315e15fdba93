using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Aurora.Api;

namespace WeldingCommon.RMS
{
    /// <summary>
    /// Equipment data collection of the processed cell: the cell result is the processing weld
    /// record's ids and judgements, and it is kept as one CSV row a day under DATA_PATH\_report\EDC.
    /// </summary>
    public class EDC : IEDC
    {
        private static readonly string[] Items = { "Time", "CellId", "LotId", "LBAD_Judge", "LDD_Judge", "VisionNG" };

        public string ReadCellResult(SequenceContext context)
        {
            var data = Status.GetProcessingWeldingData();
            return string.Join(",", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), data.CellId, data.LotId, data.LBAD_Judge, data.LDD_Judge, data.IsVisionNG);
        }

        public List<string> SendData(SequenceContext context, string str, ref string strPath)
        {
            strPath = Path.Combine(ConfigurationManager.AppSettings.Get("DATA_PATH") ?? ".", "_report", "EDC", $"{DateTime.Now:yyyyMMdd}_EDC.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            return str.Split(',').ToList();
        }

        public void GetSaveDataStr(out string strItem, out string strData, List<string> splitDataList)
        {
            strItem = string.Join(",", Items);
            strData = string.Join(",", splitDataList);
        }
    }
}
