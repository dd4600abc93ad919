// Stand-in for the EHR desktop shell's message and logging services
// (MSC.VC.Common.Service.Message, MSC.VC.Common.Service.Logging). Messages are plain Windows Forms
// message boxes. A program or test that must not stop on a modal box sets MessageService.Responder:
// every message then goes to it (text, caption) and its answer is taken instead of the box's.
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace MSC.VC.Common.Service.Message
{
    public enum InteractionResult { OK, Cancel, Yes, No }

    public enum QuestionType { OK, OKCancel, YesNo }

    public static class MessageService
    {
        /// <summary>Answers each message in place of the message box when set: (text, caption) to the answer.</summary>
        public static Func<string, string, InteractionResult> Responder;

        public static void ErrorMessage(Exception e)
        {
            ErrorMessage(null, e, "Error");
        }

        public static void ErrorMessage(Exception e, string caption)
        {
            ErrorMessage(null, e, caption);
        }

        public static void ErrorMessage(string msg, Exception e)
        {
            ErrorMessage(msg, e, "Error");
        }

        public static void ErrorMessage(string msg, Exception e, string caption)
        {
            Logging.LogService.Error(msg, e);
            Show(msg == null ? e.Message : msg + "\r\n\r\n" + e.Message, caption, QuestionType.OK, MessageBoxIcon.Error);
        }

        public static InteractionResult Ask(string msg, string caption = "", QuestionType type = QuestionType.OKCancel)
        {
            return Show(msg, caption, type, MessageBoxIcon.Question);
        }

        public static InteractionResult Ask(string msg, QuestionType type)
        {
            return Ask(msg, "", type);
        }

        internal static InteractionResult Show(string msg, string caption, QuestionType type, MessageBoxIcon icon)
        {
            if (Responder != null) return Responder(msg, caption);
            var buttons = type == QuestionType.YesNo ? MessageBoxButtons.YesNo
                        : type == QuestionType.OKCancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
            switch (MessageBox.Show(msg, caption, buttons, icon))
            {
                case DialogResult.Yes: return InteractionResult.Yes;
                case DialogResult.No: return InteractionResult.No;
                case DialogResult.Cancel: return InteractionResult.Cancel;
                default: return InteractionResult.OK;
            }
        }
    }
}

namespace MSC.VC.Common.Service.Logging
{
    /// <summary>The shell's log, written to the trace listeners.</summary>
    public static class LogService
    {
        public static void Debug(string msg)
        {
            Trace.WriteLine(msg, "Debug");
        }

        public static void Error(Exception e)
        {
            Error(null, e);
        }

        public static void Error(string msg, Exception e)
        {
            Trace.WriteLine((msg == null ? "" : msg + ": ") + e, "Error");
        }
    }
}
