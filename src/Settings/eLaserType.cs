/*
 * Offers two laser types: RnD (0) and IPG (1).
 */
using Aurora;
using System.Xml.Serialization;

namespace WeldingCommon.Settings
{
    public enum eLaserType
    {
        RnD,
        IPG
    }
}
