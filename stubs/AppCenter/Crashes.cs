// Stand-in for Microsoft.AppCenter.Crashes: on an unhandled exception it makes an error report, asks
// the app for its attachments and tells the app it is sending the report; there is no crash service
// to send to, so the sending fails (FailedToSendErrorReport) and nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class ErrorReport
    {
        internal ErrorReport(Exception exception)
        {
            Exception = exception;
            AppErrorTime = DateTimeOffset.UtcNow;
        }

        public string Id { get; } = Guid.NewGuid().ToString();

        public DateTimeOffset AppErrorTime { get; }

        public Exception Exception { get; }
    }

    public class ErrorAttachmentLog
    {
        ErrorAttachmentLog(byte[] data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public byte[] Data { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) => new ErrorAttachmentLog(data, fileName, contentType);
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }

        public object Exception { get; internal set; }
    }

    public static class Crashes
    {
        static bool _started;

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;

#pragma warning disable CS0067 // never raised: no report is ever sent
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
#pragma warning restore CS0067

        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        /// <summary>
        /// The reports made so far, with their attachments.
        /// </summary>
        internal static List<(ErrorReport report, ErrorAttachmentLog[] attachments)> Reports { get; } = new List<(ErrorReport, ErrorAttachmentLog[])>();

        internal static void Start()
        {
            if (_started) return;
            _started = true;
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => Report(e.ExceptionObject as Exception);
        }

        internal static void Report(Exception exception)
        {
            var report = new ErrorReport(exception);
            ErrorAttachmentLog[] attachments;
            try
            {
                attachments = GetErrorAttachments?.Invoke(report)?.ToArray() ?? new ErrorAttachmentLog[0];
            }
            catch (Exception)
            {
                attachments = new ErrorAttachmentLog[0];
            }
            lock (Reports) Reports.Add((report, attachments));
            // Both events are raised during the crash itself, and sending always fails. App Center
            // instead stores the report, then sends it and raises these events on the app's next
            // start.
            SendingErrorReport?.Invoke(null, new SendingErrorReportEventArgs { Report = report });
            FailedToSendErrorReport?.Invoke(null, new FailedToSendErrorReportEventArgs { Report = report, Exception = new InvalidOperationException("no crash-report service in the stand-in") });
        }
    }
}
