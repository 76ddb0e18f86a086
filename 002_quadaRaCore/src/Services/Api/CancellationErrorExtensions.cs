/*
 * Separates cancellation and time-out failures from other errors so that cancellations end
 * quietly. The observable wrapper and both delegate wrappers log each caught exception as a
 * warning tagged with the calling member. They swallow the exception when IsCancellationException
 * matches and rethrow it otherwise. FormatApiError builds the text that is logged for the errors
 * that remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IPClient.Client;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Core.Services.Api
{
    public static class CancellationErrorExtensions
    {
        public static IObservable<T> CatchCancellationErrors<T>(this IObservable<T> source, ILogger logger, [CallerMemberName] string caller = null)
        {
            return source.Catch<T, Exception>(err => {
                logger?.Log(err.Message, LogLevel.Warning, caller);
                // A cancellation completes the sequence without a value; every other error is
                // passed on unchanged.
                return IsCancellationException(err) ? Observable.Empty<T>() : Observable.Throw<T>(err);
            });
        }

        public static Func<Task<T>> CatchCancellationErrors<T>(Func<Task<T>> source, ILogger logger, [CallerMemberName]string caller = null)
        {
            return async () =>
            {
                try
                {
                    var result = await source();
                    return result;
                }
                catch (Exception err)
                {
                    logger?.Log(err.Message, LogLevel.Warning, caller);
                    if (!IsCancellationException(err))
                    {
                        throw;
                    }

                    // A swallowed cancellation yields default(T), such as null for reference
                    // types, so callers must allow for that result.
                    return default(T);
                }
            };
        }

        public static Func<Task> CatchCancellationErrors(Func<Task> source, ILogger logger = null, [CallerMemberName]string caller = null)
        {
            return async () =>
            {
                try
                {
                    await source();
                }
                catch (Exception err)
                {
                    logger?.Log(err.Message, LogLevel.Warning, caller);
                    if (!IsCancellationException(err))
                    {
                        throw;
                    }
                }
            };
        }

        public static bool IsCancellationException(Exception err)
        {
            // Message and stack trace are searched together in lower case, so a match in either
            // one counts.
            var errMsg = (err.Message + err.StackTrace).ToLower();

            var isCancellationName =
                (err is WebException ||
                 err is TaskCanceledException ||
                 err is ApiException) && (errMsg.ToLower().Contains(" canceled") || errMsg.ToLower().Contains(" aborted") ||
                                           errMsg.ToLower().Contains(" timed out") || errMsg.ToLower().Contains(" timed-out"));
            if (isCancellationName)
            {
                return true;
            }

            var isAggregateCancellation = err is AggregateException && IsCancellationException(err.InnerException);
            if (isAggregateCancellation)
            {
                return true;
            }

            // Other exceptions are judged by what they wrap. An AggregateException is checked
            // through all its flattened inner exceptions, and any other exception through its
            // InnerException. A WebException inside an InvalidOperationException therefore still
            // counts.
            var exceptions = (err as AggregateException)?.Flatten().InnerExceptions ?? new List<Exception> { err.InnerException }.AsReadOnly();
            return exceptions.Where(x => x != null).Any(IsCancellationException);
        }

        public static string FormatApiError(this Exception e)
        {
            if (e is ApiException apiException)
            {
                // ApiException adds the HTTP error code and the response content in front of the
                // message.
                return $"API-ERROR {apiException.ErrorCode}: {apiException.ErrorContent} -> {apiException.Message}\n{e.ToLongMessage()}";
            }

            return e.GetType().Name + ": " + e.ToLongMessage();
        }
    }
}
