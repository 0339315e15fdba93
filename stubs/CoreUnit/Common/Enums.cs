// Stand-in for CoreUnit's common enums (CoreUnit.Common.LogUnit.eLogLevel, CoreUnit.Common.UtilUnit.eLanguage),
// with the members the settings name.
namespace CoreUnit.Common.LogUnit
{
    public enum eLogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
    }
}

namespace CoreUnit.Common.UtilUnit
{
    public enum eLanguage
    {
        En,
        Ko,
    }
}
