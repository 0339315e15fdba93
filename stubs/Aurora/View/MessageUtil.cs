// Stand-in for the host framework's toasts and message boxes (Aurora.View.MessageUtil, Aurora.View.MessageDialog):
// no window is shown; each message is kept (kind, title, text) and logged, and a question gets the answer the
// operator has set in Answer (Yes unless set).
using System.Collections.Generic;
using System.Windows;
using Aurora.Api;

namespace Aurora.View
{
    public static partial class MessageUtil
    {
        private static readonly Logger Log = new Logger("MessageUtil");

        public static List<(string Kind, string Title, string Text)> Shown { get; } = new List<(string, string, string)>();

        public static bool Answer { get; set; } = true;

        internal static void Keep(string kind, string title, string text, Logger log = null)
        {
            lock (Shown)
                Shown.Add((kind, title, text));
            (log ?? Log).I($"{kind} {title}: {text}");
        }

        public static void ShowWarningToast(string text, Logger Log = null) => Keep("Warning", null, text, Log);
        public static void ShowErrorToast(string text, Logger Log = null) => Keep("Error", null, text, Log);
        public static void ShowSuccessToast(string text, Logger Log = null) => Keep("Success", null, text, Log);
        public static void CreateAndShowMessageDialog(string title, string message) => Keep("Dialog", title, message);

        public static bool ShowYesNoMessageDialog(string title, string message)
        {
            Keep("YesNo", title, message);
            return Answer;
        }
    }

    public static partial class MessageDialog
    {
        public enum Type { Default, YesOrNo }

        public enum Result { None, Ok, Yes, No }

        public static Result Show(Window owner, string title, string message, Type type)
        {
            MessageUtil.Keep(type.ToString(), title, message);
            if (type == Type.Default)
                return Result.Ok;
            return MessageUtil.Answer ? Result.Yes : Result.No;
        }
    }
}
