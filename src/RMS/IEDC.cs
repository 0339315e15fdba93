/*
 * Contract for reading a cell result and sending data, which may reassign the caller's path
 * string. It also builds item and data strings from a split list.
 */
using System.Collections.Generic;
using Aurora;
using Aurora.Api;

namespace WeldingCommon.RMS
{
    public interface IEDC
    {
        string ReadCellResult(SequenceContext context);

        List<string> SendData(SequenceContext context, string str, ref string strPath);
        void GetSaveDataStr(out string strItem, out string strData, List<string> splitDataList);
        
    }
}
