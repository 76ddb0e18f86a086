/*
 * Declares logging with levels and categories for plain messages, exceptions and debug output.
 * Each call is tagged with the caller's member, file and line, which the compiler fills in. OnLog
 * streams log messages, and GetCompressedLogs returns the log file as a compressed stream.
 */
using quadaRa.Core.Models.Logger;
using System;
using System.Threading.Tasks;

namespace quadaRa.Core.Services.Logger
{
    public interface ILogger
    {
        IObservable<LogMessage> OnLog { get; }
        /// <summary>
        /// Leave memberName, filePath and line out: the compiler fills them in from the call site,
        /// and passing values replaces them.
        /// </summary>
        void Log(string log, LogLevel logLevel = LogLevel.Info,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0,
            LogCategory logCategory = LogCategory.Other);

        /// <summary>
        /// Unlike in Log, logLevel and logCategory come after the caller fields. Pass them by name,
        /// as in logLevel: LogLevel.Warning, because a positional level would land on memberName
        /// and fail to compile.
        /// </summary>
        void LogException(Exception ex,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0,
            LogLevel logLevel = LogLevel.Error,
            LogCategory logCategory = LogCategory.Other);

        LogLevel MinLogLevel { get; set; }

        /// <summary>
        /// logCategory also follows the caller fields here, so it too must be passed by name.
        /// </summary>
        void DebugLog(string log, TimeSpan? toastDisplayTime = null, int padding = 2, string seperator = "#", int seperatorCount = 100,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0,
            LogCategory logCategory = LogCategory.Other);

        /// <summary>
        /// Returns a BrotliStream of the LogFile, the recipient have to close it
        /// </summary>
        Task<System.IO.Stream> GetCompressedLogs();
    }
}
