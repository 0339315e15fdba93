using AuroraLBAD;

namespace WeldingCommon.Views
{
    public partial class UCLBADDeviceViewModel
    {
        /// <summary>
        /// Adds a result row made from the send fields (lot, cell, recipe; result OK) to the list and
        /// its detail, as the device's own results are shown. A later poll that finds another count on
        /// the device rebuilds the list from the device.
        /// </summary>
        private void TestAdd(object obj)
        {
            LBAD_PILOT.stReceiveData data = new LBAD_PILOT.stReceiveData
            {
                LotID = strLotID,
                CellID = strCellID,
                nRecipeID = (short)RecipeNo,
                nResultFlag = 0,
            };
            stLBAD_Result result = ConvertStructResultData(data);
            lsLBAD_Result.Add(result);
            LBAD_ReceivedList.Add(new LBAD_Result_List
            {
                nRecipeID = result.nRecipeID,
                LotID = result.LotID,
                CellID = result.CellID,
                nResultFlag = "OK",
            });
        }

        /// <summary>
        /// Copies one received result into the screen's result layout, each statistics array as the
        /// four channels (missing channels read 0).
        /// </summary>
        private stLBAD_Result ConvertStructResultData(LBAD_PILOT.stReceiveData data)
        {
            return new stLBAD_Result
            {
                nBodySize = data.nBodySize,
                nCmd = data.nCmd,
                LotID = data.LotID,
                CellID = data.CellID,
                nRecipeID = data.nRecipeID,
                nResultFlag = data.nResultFlag,
                arrAverage = FourChannels(data.arrAverage),
                arrMin = FourChannels(data.arrMin),
                arrMax = FourChannels(data.arrMax),
                arrStdev = FourChannels(data.arrStdev),
                dRateDifference = data.dRateDifference,
                dCenterX = data.dCenterX,
                dCenterY = data.dCenterY,
                dCircularity = data.dCircularity,
                dOuterDiameter = data.dOuterDiameter,
            };
        }

        private static double[] FourChannels(double[] values)
        {
            double[] channels = new double[4];
            if (values != null)
                System.Array.Copy(values, channels, System.Math.Min(values.Length, 4));
            return channels;
        }
    }
}
