/*
 * Wraps a list of LBAD result records. The one-record constructor adds its argument, and a null
 * argument leaves the list empty.
 */
using System.Collections.Generic;

namespace WeldingCommon.Data
{
    public class Stream_LBAD_Result_List
    {
        public List<LBAD_Reulst_List> LBADResultList = new List<LBAD_Reulst_List>();

        public Stream_LBAD_Result_List()
        {

        }

        public Stream_LBAD_Result_List(LBAD_Reulst_List lbadData)
        {
            if (lbadData == null)
            { 
                return; 
            }

            LBADResultList.Add(lbadData);

        }

    }
}
