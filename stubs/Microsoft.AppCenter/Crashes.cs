// Stand-in for Microsoft.AppCenter.Crashes (App Center crash reporting), which NuGet does not serve here.
// Written from the app's calls (App.xaml.cs and the ViewModels). No report is collected or sent, so the
// events are never raised; the callbacks the app sets are kept as properties.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class AndroidErrorDetails
    {
        public string ThreadName { get; set; }
    }

    public class ErrorReport
    {
        public string StackTrace { get; set; }

        public AndroidErrorDetails AndroidDetails { get; set; }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }

        public Exception Exception { get; set; }
    }

    public class ErrorAttachmentLog
    {
        readonly string _text;
        readonly string _fileName;

        ErrorAttachmentLog(string text, string fileName)
        {
            _text = text;
            _fileName = fileName;
        }

        /// <summary>
        /// Builds a text attachment. It is only attached when handed to a report, which the stand-in never sends.
        /// </summary>
        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog(text, fileName);
        }
    }

    public static class Crashes
    {
        static volatile bool _enabled = true;

        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;

        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;

        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }

        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }

        public static Task SetEnabledAsync(bool enabled)
        {
            _enabled = enabled;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Accepts the user's answer; no report is held, so there is nothing to send or drop.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
        }
    }
}
