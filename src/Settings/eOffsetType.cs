/*
 * Offset source: entered manually (0) or read from CSV (1).
 */
namespace WeldingCommon.Settings
{
    public enum eOffsetType
    {
        manual = 0,
        CSV = 1,
    }
}
