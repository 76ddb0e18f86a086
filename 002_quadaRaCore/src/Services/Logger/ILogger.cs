/*
 * Declares the app's logging contract. It also extends MvvmCross's IMvxLog, so one object can
 * serve as the framework logger. Caller-info attributes fill in member, file and line at each call
 * site. In LogService, Initialize loads the NLog settings and creates the OnLog subject, so it
 * must run before any log call. Each message below MinLogLevel is dropped; the others go to OnLog
 * and then to NLog.
 */
using System.Reactive.Disposables;
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.Services.Logger
{
    public interface ILogger : MvvmCross.Logging.IMvxLog
    {
        /// <summary>
        /// Messages with a lower level reach neither OnLog nor NLog; LogService defaults this to
        /// Info.
        /// </summary>
        LogLevel MinLogLevel { get; set; }
        /// <summary>
        /// LogService replays the last 1,000 messages to each new subscriber.
        /// </summary>
        IObservable<LogMessage> OnLog { get; }
        void Initialize(System.Reflection.Assembly assembly, string assemblyName);

        void Log(string log,
                 LogLevel level = LogLevel.Info,
                 [System.Runtime.CompilerServices.CallerMemberName] string caller = null,
                 [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
                 [System.Runtime.CompilerServices.CallerLineNumber] int line = 0,
                 LogCategory category = LogCategory.Other);

        void LogException(Exception ex,
                                [System.Runtime.CompilerServices.CallerMemberName] string memberName = null,
                                [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
                                [System.Runtime.CompilerServices.CallerLineNumber] int line = 0,
                                LogLevel logLevel = LogLevel.Error,
                                LogCategory category = LogCategory.Other);

        void DebugLog(string log,
                      TimeSpan? toastDisplayTime = null,
                      int padding = 2,
                      string seperator = "#",
                      int seperatorCount = 100,
                      [System.Runtime.CompilerServices.CallerMemberName] string memberName = null,
                      [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
                      [System.Runtime.CompilerServices.CallerLineNumber] int line = 0,
                      LogCategory logCategory = LogCategory.Other);

        Task<System.IO.Stream> GetCompressedLogs();
    }
}
