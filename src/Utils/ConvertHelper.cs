using System;

namespace WeldingCommon.Utils
{
    /// <summary>
    /// Value conversions for PLC words.
    /// </summary>
    public static partial class ConvertHelper
    {
        /// <summary>
        /// Divides a scaled PLC value by 10^placePoint in decimal arithmetic, so 1234 with
        /// placePoint 2 gives exactly 12.34.
        /// </summary>
        public static decimal DownScaleDecimal(double value, int placePoint)
        {
            decimal result = (decimal)value;
            for (int i = 0; i < placePoint; i++)
                result /= 10m;
            for (int i = 0; i > placePoint; i--)
                result *= 10m;
            return result;
        }
    }
}
