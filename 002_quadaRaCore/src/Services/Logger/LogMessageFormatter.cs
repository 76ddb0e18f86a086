/*
 * Fills in the text of MvvmCross log messages that use named placeholders, and adds short logging
 * overloads that pass on the caller's member name, file and line. SimulateStructuredLogging delays
 * the work: it wraps the message function, and the text is built only when the returned function
 * is called. Named placeholders become numeric indices, and string.Format then fills them from the
 * parameters. The LoggerExtensions overloads only reorder arguments into the ILogger signatures.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace quadaRa.Core.Services.Logger
{
    /// <summary>
    /// Turns an MvvmCross log message with named placeholders ("{Name}") and its parameters into
    /// the finished text.
    /// </summary>
    public static class LogMessageFormatter
    {
        /// <summary>
        /// Skips escaped "{{" and "}}". The name may not contain braces, ':' or ','. Anything after
        /// the name, such as ",5" or ":N2", is captured as format and kept.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"(?<!\{)\{(?<name>[^{}:,]+)(?<format>[^{}]*)\}(?!\})");

        public static Func<string> SimulateStructuredLogging(Func<string> messageFunc, object[] formatParameters)
        {
            // With no parameters the message is passed through untouched, so literal braces in it
            // are never formatted.
            if (formatParameters == null || formatParameters.Length == 0)
                return messageFunc;

            // The names list is created inside the lambda, so each evaluation numbers the names
            // from 0 again.
            return () =>
            {
                // Each distinct name takes the next parameter, in the order the names appear.
                var names = new List<string>();
                var template = Placeholder.Replace(messageFunc(), match =>
                {
                    var name = match.Groups["name"].Value;
                    // A numeric name keeps its own index. For example "{1}" stays argument 1 and
                    // is not added to names.
                    if (!int.TryParse(name, out var index))
                    {
                        // A repeated name reuses its index. With parameters [7, 3], "User {Id}
                        // sent {Count} to {Id}" becomes "{0} ... {1} ... {0}", which gives "User 7
                        // sent 3 to 7".
                        index = names.IndexOf(name);
                        if (index < 0)
                        {
                            names.Add(name);
                            index = names.Count - 1;
                        }
                    }

                    // The captured alignment or format string is appended after the index, so
                    // "{Price:N2}" turns into "{0:N2}".
                    return "{" + index + match.Groups["format"].Value + "}";
                });

                try
                {
                    // Throws FormatException when an index exceeds the parameters, for example
                    // three distinct names with two parameters.
                    return string.Format(template, formatParameters);
                }
                catch (FormatException)
                {
                    // In that case the indexed template is logged as it is, so a bad message never
                    // throws out of logging.
                    return template;
                }
            };
        }
    }

    public static class LoggerExtensions
    {
        public static void Info(this ILogger logger, string message,
            [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            logger.Log(message, Models.Logger.LogLevel.Info, caller);
        }

        /// <summary>
        /// The short forms the view models and pages call: level and category right after the
        /// message or exception.
        /// </summary>
        public static void Log(this ILogger logger, string message, Models.Logger.LogLevel level, Models.Logger.LogCategory category,
            [System.Runtime.CompilerServices.CallerMemberName] string caller = null,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            // ILogger takes the caller details before the category, so the arguments are reordered
            // here.
            logger.Log(message, level, caller, filePath, line, category);
        }

        public static void LogException(this ILogger logger, Exception ex, Models.Logger.LogLevel level, Models.Logger.LogCategory category,
            [System.Runtime.CompilerServices.CallerMemberName] string caller = null,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            logger.LogException(ex, caller, filePath, line, level, category);
        }

        public static void LogException(this ILogger logger, Exception ex, Models.Logger.LogCategory category,
            [System.Runtime.CompilerServices.CallerMemberName] string caller = null,
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            // The overload without a level always logs at Error.
            logger.LogException(ex, caller, filePath, line, Models.Logger.LogLevel.Error, category);
        }
    }
}
