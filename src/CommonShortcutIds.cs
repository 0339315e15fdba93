/*
 * Shortcut names with spaces for display, in a class that has no access modifier and so is visible
 * only inside its own assembly.
 */
namespace WeldingCommon
{
    class CommonShortcutIds
    {
        public const string StartMain = "Start Main";
        public const string ScreenCapture = "Screen Capture";
    }
}
