/*
 * Plain record of one LBAD measurement: recipe, lot and cell IDs, a result flag, rate difference,
 * centre, circularity and outer diameter.
 */
namespace WeldingCommon.Data
{
    public class LBAD_Reulst_List
    {
        public short nRecipeID { get; set; }
        public string LotID { get; set; }
        public string CellID { get; set; }
        public string nResultFlag { get; set; }
        public double dRateDifference { get; set; }
        public double dCenterX { get; set; }
        public double dCenterY { get; set; }
        public double dCircularity { get; set; }
        public double dOuterDiameter { get; set; }

        public LBAD_Reulst_List()
        {

        }
    }
}
