/*
 * Translates MvvmCross log levels into the app's LogLevel enum, renaming Warn to Warning.
 */
using MvvmCross.Logging;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.Extensions
{
    public static class MvxLogExtensions
    {
        public static LogLevel ToLogLevel(this MvxLogLevel trace)
        {
            switch (trace)
            {
                case MvxLogLevel.Debug:
                    return LogLevel.Debug;
                case MvxLogLevel.Info:
                    return LogLevel.Info;
                case MvxLogLevel.Warn:
                    return LogLevel.Warning;
                case MvxLogLevel.Error:
                    return LogLevel.Error;
                case MvxLogLevel.Fatal:
                    return LogLevel.Fatal;
                // Any MvxLogLevel not listed above maps to Debug, so the conversion never throws.
                default:
                    return LogLevel.Debug;
            }
        }
    }
}
