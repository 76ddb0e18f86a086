using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Logging;
using NLog;
using NLog.Config;
using quadaRa.Core.Common;
using quadaRa.Core.Extensions;
using quadaRa.Core.Models.Logger;
using LogLevel = quadaRa.Core.Models.Logger.LogLevel;
using System.IO;
using System.IO.Compression;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Threading.Tasks;

namespace quadaRa.Core.Services.Logger
{
    public class LogService : ILogger
    {
        public LogLevel MinLogLevel { get; set; } = LogLevel.Info;
        private NLog.Logger _logger;

        private ISubject<LogMessage> _onLog;

        public IObservable<LogMessage> OnLog => _onLog;

        public void Initialize(Assembly assembly, string assemblyName)
        {
            var resource = $"{assemblyName}.NLog.config";
            var stream = assembly.GetManifestResourceStream(resource);
            var xmlReader = XmlReader.Create(stream);
            LogManager.Configuration = new XmlLoggingConfiguration(xmlReader, null);
            _logger = LogManager.GetCurrentClassLogger();
            _onLog = CreateLogSubject();
        }

        private ISubject<LogMessage> CreateLogSubject()
        {
            return new ReplaySubject<LogMessage>(1_000);
        }

        public void Log(string log,
                        LogLevel level = LogLevel.Info,
                        [CallerMemberName] string caller = null,
                        [CallerFilePath] string filePath = null,
                        [CallerLineNumber] int line = 0,
                        LogCategory category = LogCategory.Other)
        {
            DoLog($"[{category}]:{caller}:{line} {log}", level, category);
        }

        public void LogException(Exception ex,
                                 [CallerMemberName] string memberName = null,
                                 [CallerFilePath] string filePath = null,
                                 [CallerLineNumber] int line = 0,
                                 LogLevel logLevel = LogLevel.Error,
                                 LogCategory category = LogCategory.Other)
        {
            if (ex == null)
            {
                DoLog(
                    $"[{category}]:{memberName}:{line} called {nameof(LogException)} with NULL",
                    LogLevel.Error, category);
                return;
            }

            DoLog(
                $"[{category}]:{memberName}:{line} {ex.GetType().FullName} : {ex.ToLongMessage()} \n {ex.StackTrace}",
                logLevel, category);
        }

        private void DoLog(string log, LogLevel logLevel = LogLevel.Info,
                           LogCategory logCategory = LogCategory.Other)
        {
            if (logLevel < MinLogLevel)
            {
                return; // don't log just return
            }

            _onLog.OnNext(new LogMessage(log, logLevel, DateTime.Now, 0, logCategory));

            switch (logLevel)
            {
                case LogLevel.Debug:
                    _logger.Debug(log);
                    break;
                case LogLevel.Info:
                    _logger.Info(log);
                    break;
                case LogLevel.Warning:
                    _logger.Warn(log);
                    break;
                case LogLevel.Error:
                    _logger.Error(log);
                    break;
                case LogLevel.Fatal:
                    _logger.Fatal(log);
                    break;
                default:
                    _logger.Info(log);
                    break;
            }
        }

        private readonly SerialDisposable _logToast = new SerialDisposable();

        public virtual void DebugLog(string log,
                                     TimeSpan? toastDisplayTime = null,
                                     int padding = 2,
                                     string seperator = "#",
                                     int seperatorCount = 100,
                                     [CallerMemberName] string memberName = null,
                                     [CallerFilePath] string filePath = null,
                                     [CallerLineNumber] int line = 0,
                                     LogCategory logCategory = LogCategory.Other)
        {
            DoLog(CreateDebugLogString(log, padding, seperator, seperatorCount, memberName,
                                       filePath, line,
#if DEBUG
                true
#else
                false
#endif
                ), LogLevel.Debug, logCategory);

            _logToast.Disposable = Mvx.IoCProvider.Resolve<IUserDialogs>().Toast(new ToastConfig(log)
            {
                Duration = toastDisplayTime ?? TimeSpan.FromSeconds(10),
                BackgroundColor = System.Drawing.Color.Gold,
                MessageTextColor = System.Drawing.Color.Black
            });
        }

        private static string CreateDebugLogString(string log, int padding, string seperator,
                                                   int seperatorCount,
                                                   [CallerMemberName] string memberName = null,
                                                   [CallerFilePath] string filePath = null,
                                                   [CallerLineNumber] int line = 0,
                                                   bool appendMeta = true)
        {
            var logMeta = appendMeta
                ? $"  {filePath.Split('/').LastOrDefault()}->{memberName}: {line} [Thread: {Thread.CurrentThread.ManagedThreadId}]  "
                : "";

            var seperatorUpper = Enumerable.Range(0, Math.Max(0, (seperatorCount - logMeta.Length) / 2))
                                           .Select(_ => seperator)
                                           .Aggregate(string.Empty, (s, c) => s + c)
                                 + logMeta
                                 + Enumerable.Range(0, Math.Max(0,
                                       (seperatorCount - logMeta.Length + 1) / 2))
                                             .Select(_ => seperator)
                                             .Aggregate(string.Empty, (s, c) => s + c);
            var seperatorLower = Enumerable.Range(0, seperatorCount)
                                           .Select(_ => seperator)
                                           .Aggregate(string.Empty, (s, c) => s + c);
            var seperatorPadding = Enumerable.Range(0, padding)
                                             .Select(_ => "\n")
                                             .Aggregate(string.Empty, (s, c) => s + c);

            if (string.IsNullOrWhiteSpace(log))
            {
                log = logMeta;
                seperatorUpper = seperatorLower;
            }

            return $"{seperatorUpper}\n{seperatorPadding}{log}\n{seperatorPadding}{seperatorLower}";
        }

        public async Task<Stream> GetCompressedLogs()
        {
            var logFiles = Directory.EnumerateFiles(Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder
                                                                     .MyDocuments), "logs"));

            var logsStream = new MemoryStream();

            using (var archive = new ZipArchive(logsStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in logFiles)
                {
                    var zipArchiveEntry = archive.CreateEntry(Path.GetFileName(file));
                    using (var readStreamW = File.OpenRead(file))
                    using (var entryStream = zipArchiveEntry.Open())
                    using (var sw = new StreamWriter(entryStream))
                    {
                        readStreamW.Seek(0, SeekOrigin.Begin);
                        await readStreamW.CopyToAsync(sw.BaseStream);
                    }
                }
            }

            logsStream.Seek(0, SeekOrigin.Begin);

            return logsStream;
        }

        public bool Log(MvxLogLevel logLevel,
                        Func<string> messageFunc,
                        Exception exception = null,
                        params object[] formatParameters)
        {
            if (exception != null)
            {
                LogException(exception);
            }

            if (messageFunc == null)
            {
                DoLog("", logLevel.ToLogLevel());
                return true;
            }

            var func = LogMessageFormatter.SimulateStructuredLogging(messageFunc,
                                                                     formatParameters);

            DoLog(func(), logLevel.ToLogLevel());
            return true;
        }

        public bool IsLogLevelEnabled(MvxLogLevel logLevel)
        {
            return MinLogLevel <= logLevel.ToLogLevel();
        }
    }
}
