// Stand-in for the host framework's message boxes and toasts (Aurora.View.MessageUtil, MessageDialog): each message
// is written to the console and kept in Shown (kind, title, text) for the host to read back; a Yes/No question is
// answered by Answer, which the operator side (a host or a test) sets beforehand.
using System;
using System.Collections.Generic;
using Aurora.Api;

namespace Aurora.View
{
    public static partial class MessageUtil
    {
        public static readonly List<(string Kind, string Title, string Text)> Shown = new List<(string, string, string)>();

        /// <summary>The operator's answer to the next Yes/No question.</summary>
        public static bool Answer { get; set; } = true;

        internal static void Keep(string kind, string title, string text, Logger log = null)
        {
            lock (Shown)
                Shown.Add((kind, title, text));
            Console.WriteLine($"[{kind}] {title}: {text}");
            if (kind == "Error") log?.E(text);
            else if (kind == "Warning") log?.W(text);
            else log?.I(text);
        }

        public static void CreateAndShowMessageDialog(string title, string message) => Keep("Dialog", title, message);

        public static void ShowErrorToast(string text, Logger Log = null) => Keep("Error", "", text, Log);

        public static void ShowWarningToast(string text, Logger Log = null) => Keep("Warning", "", text, Log);

        public static void ShowSuccessToast(string text, Logger Log = null) => Keep("Success", "", text, Log);

        public static bool ShowYesNoMessageDialog(string title, string message)
        {
            Keep("YesNo", title, message);
            return Answer;
        }
    }

    public static partial class MessageDialog
    {
        public enum Type
        {
            Default,
            YesNo,
            YesOrNo = YesNo,
        }

        public enum Result
        {
            None,
            Ok,
            Yes,
            No,
        }

        public static Result Show(System.Windows.Window owner, string title, string message, Type type = Type.Default)
        {
            MessageUtil.Keep(type == Type.Default ? "Dialog" : "YesNo", title, message);
            return type == Type.Default ? Result.Ok : MessageUtil.Answer ? Result.Yes : Result.No;
        }
    }
}
