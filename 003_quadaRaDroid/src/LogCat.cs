/*
 * Writes log lines to the Android system log and republishes each one as a LogMessage on an
 * observable. The ILogger overloads prefix the text with category, caller and line number; the
 * MvvmCross overload appends any format parameters. All of them pass through Write, which drops
 * messages below MinLogLevel, notifies OnLog subscribers and then picks the Android log priority
 * from the level. Initialize does nothing, so logging works without any set-up call.
 */
using System;
using System.IO;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Logging;
using quadaRa.Core.Extensions;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Droid
{
    /// <summary>
    /// Logs to the Android system log under the "meltenex" tag. It needs no set-up, so it serves
    /// where the container has no ILogger yet: in services and activities that start before setup.
    /// </summary>
    public class LogCat : ILogger
    {
        private const string Tag = "meltenex";

        /// <summary>
        /// OnNext runs synchronously inside Write, so subscribers run on the logging thread before
        /// the system log call.
        /// </summary>
        private readonly Subject<LogMessage> _onLog = new Subject<LogMessage>();

        /// <summary>
        /// With the default Debug, every Debug, Info, Warning or Error message passes Write's
        /// filter.
        /// </summary>
        public LogLevel MinLogLevel { get; set; } = LogLevel.Debug;

        public IObservable<LogMessage> OnLog => _onLog;

        /// <summary>
        /// The system log has no configuration to read.
        /// </summary>
        public void Initialize(Assembly assembly, string assemblyName)
        {
        }

        public void Log(string log,
                        LogLevel level = LogLevel.Info,
                        [CallerMemberName] string caller = null,
                        [CallerFilePath] string filePath = null,
                        [CallerLineNumber] int line = 0,
                        LogCategory category = LogCategory.Other)
        {
            Write($"[{category}]:{caller}:{line} {log}", level, category);
        }

        public void LogException(Exception ex,
                                 [CallerMemberName] string memberName = null,
                                 [CallerFilePath] string filePath = null,
                                 [CallerLineNumber] int line = 0,
                                 LogLevel logLevel = LogLevel.Error,
                                 LogCategory category = LogCategory.Other)
        {
            // Because of the null-conditionals, a null exception still logs a line, with an empty
            // type, message and stack trace.
            Write($"[{category}]:{memberName}:{line} {ex?.GetType().FullName} : {ex?.Message}\n{ex?.StackTrace}", logLevel, category);
        }

        public void DebugLog(string log,
                             TimeSpan? toastDisplayTime = null,
                             int padding = 2,
                             string seperator = "#",
                             int seperatorCount = 100,
                             [CallerMemberName] string memberName = null,
                             [CallerFilePath] string filePath = null,
                             [CallerLineNumber] int line = 0,
                             LogCategory logCategory = LogCategory.Other)
        {
            // Always written at Debug level, so raising MinLogLevel above Debug silences DebugLog
            // entirely.
            Write($"[{logCategory}]:{memberName}:{line} {log}", LogLevel.Debug, logCategory);
        }

        /// <summary>
        /// The system log keeps no files of the app, so the archive is empty.
        /// </summary>
        public Task<Stream> GetCompressedLogs()
        {
            return Task.FromResult<Stream>(new MemoryStream());
        }

        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            if (exception != null)
            {
                // The caller attributes are filled in here, so this entry shows "Log" as the
                // member and this line's number, and it is logged at Error whatever logLevel is.
                LogException(exception);
            }

            if (messageFunc != null)
            {
                // The parameters are appended, not formatted into the message: { 1, "a" } adds "
                // [1, a]".
                var parameters = formatParameters?.Length > 0 ? " [" + string.Join(", ", formatParameters) + "]" : "";
                Write(messageFunc() + parameters, logLevel.ToLogLevel());
            }
            // Returns true even when Write filtered the message out.
            return true;
        }

        public bool IsLogLevelEnabled(MvxLogLevel logLevel)
        {
            // Uses the same comparison as Write, so a level reported as enabled is also written.
            return MinLogLevel <= logLevel.ToLogLevel();
        }

        private void Write(string message, LogLevel level, LogCategory category = LogCategory.Other)
        {
            if (level < MinLogLevel)
            {
                return;
            }

            _onLog.OnNext(new LogMessage(message, level, DateTime.Now, 0, category));
            // Any level other than Debug, Info or Warning falls through to Log.Error.
            switch (level)
            {
                case LogLevel.Debug:
                    Android.Util.Log.Debug(Tag, message);
                    break;
                case LogLevel.Info:
                    Android.Util.Log.Info(Tag, message);
                    break;
                case LogLevel.Warning:
                    Android.Util.Log.Warn(Tag, message);
                    break;
                default:
                    Android.Util.Log.Error(Tag, message);
                    break;
            }
        }
    }
}
