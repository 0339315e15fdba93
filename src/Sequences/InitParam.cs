/*
 * Holds one settable flag, StartWithManual, with no other behavior.
 */
namespace WeldingCommon.Sequences
{
    public class InitParam
    {
        public bool StartWithManual { get; set; }
    }
}
