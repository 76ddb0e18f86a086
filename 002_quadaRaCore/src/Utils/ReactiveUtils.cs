using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Http;

namespace quadaRa.Core.Utils
{
    /// <summary>
    /// Rx operators shared by the services and view models. Operators that log fall back to the
    /// ILogger of the container when no logger is passed.
    /// </summary>
    public static class ReactiveUtils
    {
        private static ILogger ResolveLogger(ILogger logger)
        {
            return logger ?? (Mvx.IoCProvider.TryResolve<ILogger>(out var resolved) ? resolved : null);
        }

        public static IObservable<T> WhereNotNull<T>(this IObservable<T> observable)
        {
            return observable.Where(x => x != null);
        }

        public static IObservable<bool> WhereIsTrue(this IObservable<bool> observable)
        {
            return observable.Where(x => x);
        }

        public static IObservable<bool> WhereIsFalse(this IObservable<bool> observable)
        {
            return observable.Where(x => !x);
        }

        public static IObservable<Unit> AsUnit<T>(this IObservable<T> observable)
        {
            return observable.Select(_ => Unit.Default);
        }

        /// <summary>
        /// Runs the action on each subscription, before the source is subscribed.
        /// </summary>
        public static IObservable<T> Prepare<T>(this IObservable<T> observable, Action prepare)
        {
            return Observable.Defer(() =>
            {
                prepare();
                return observable;
            });
        }

        /// <summary>
        /// Awaits the action on each subscription, then subscribes the source.
        /// </summary>
        public static IObservable<T> PrepareAsync<T>(this IObservable<T> observable, Func<Task> prepare,
            IScheduler scheduler = null)
        {
            return Observable.FromAsync(prepare, scheduler ?? Scheduler.Default).SelectMany(_ => observable);
        }

        public static IObservable<T> DoError<T>(this IObservable<T> observable, Action<Exception> onError)
        {
            return observable.Do(_ => { }, onError);
        }

        public static IObservable<T> DoComplete<T>(this IObservable<T> observable, Action onCompleted)
        {
            return observable.Do(_ => { }, onCompleted);
        }

        /// <summary>
        /// An error completes the sequence instead.
        /// </summary>
        public static IObservable<T> IgnoreError<T>(this IObservable<T> observable)
        {
            return observable.Catch(Observable.Empty<T>());
        }

        /// <summary>
        /// Subscribes and drops the values and the error; disposing the result stops it.
        /// </summary>
        public static IDisposable FireAndForget<T>(this IObservable<T> observable)
        {
            return observable.Subscribe(_ => { }, _ => { });
        }

        /// <summary>
        /// Runs the action when a subscription is disposed.
        /// </summary>
        public static IObservable<T> OnDispose<T>(this IObservable<T> observable, Action onDispose)
        {
            return Observable.Create<T>(observer =>
            {
                var subscription = observable.Subscribe(observer);
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    onDispose();
                });
            });
        }

        /// <summary>
        /// Logs an error and passes it on; without a message the exception itself is logged.
        /// </summary>
        public static IObservable<T> LogError<T>(this IObservable<T> observable, ILogger logger = null,
            Func<Exception, string> message = null, LogLevel level = LogLevel.Error,
            LogCategory category = LogCategory.Other, [CallerMemberName] string TAG = null)
        {
            return observable.Do(_ => { }, e =>
            {
                var log = ResolveLogger(logger);
                if (message == null)
                    log?.LogException(e, TAG, logLevel: level, category: category);
                else
                    log?.Log(message(e), level, TAG, category: category);
            });
        }

        public static IObservable<T> LogError<T>(this IObservable<T> observable, string message,
            LogLevel level = LogLevel.Error, LogCategory category = LogCategory.Other,
            [CallerMemberName] string TAG = null)
        {
            return observable.LogError(null, e => $"{message}: {e.ToLongMessage()}", level, category, TAG);
        }

        /// <summary>
        /// Logs only errors of type TException.
        /// </summary>
        public static IObservable<T> LogError<T, TException>(IObservable<T> observable, ILogger logger,
            Func<TException, string> message, LogLevel level = LogLevel.Error,
            LogCategory category = LogCategory.Other, [CallerMemberName] string TAG = null)
            where TException : Exception
        {
            return observable.Do(_ => { }, e =>
            {
                if (e is TException exception)
                    ResolveLogger(logger)?.Log(message(exception), level, TAG, category: category);
            });
        }

        public static IObservable<T> LogOnNext<T>(this IObservable<T> observable, ILogger logger,
            Func<T, string> message, LogLevel level = LogLevel.Info, [CallerMemberName] string caller = null,
            LogCategory category = LogCategory.Other, string TAG = null)
        {
            return observable.Do(x => ResolveLogger(logger)?.Log(message(x), level, TAG ?? caller, category: category));
        }

        public static IObservable<T> LogOnNext<T>(this IObservable<T> observable, ILogger logger, string message,
            LogLevel level = LogLevel.Info, LogCategory category = LogCategory.Other,
            [CallerMemberName] string caller = null)
        {
            return observable.LogOnNext(logger, _ => message, level, caller, category);
        }

        public static IObservable<T> LogOnNext<T>(this IObservable<T> observable, string message,
            LogLevel level = LogLevel.Info, LogCategory category = LogCategory.Other,
            [CallerMemberName] string caller = null)
        {
            return observable.LogOnNext(null, _ => message, level, caller, category);
        }

        public static IObservable<T> LogNext<T>(this IObservable<T> observable, ILogger logger,
            Func<T, string> message, LogLevel level = LogLevel.Info, [CallerMemberName] string caller = null,
            LogCategory category = LogCategory.Other)
        {
            return observable.LogOnNext(logger, message, level, caller, category);
        }

        public static IObservable<T> LogComplete<T>(this IObservable<T> observable, string message,
            LogLevel level = LogLevel.Info, LogCategory category = LogCategory.Other,
            [CallerMemberName] string caller = null)
        {
            return observable.DoComplete(() => ResolveLogger(null)?.Log(message, level, caller, category: category));
        }

        /// <summary>
        /// Resubscribes after an error, each time after the delay, until the timeout has passed
        /// since the first subscription (never, when it is null); then the error is passed on.
        /// </summary>
        public static IObservable<T> Retry<T>(this IObservable<T> observable, TimeSpan? timeout,
            TimeSpan? delay = null, IScheduler scheduler = null)
        {
            return Observable.Defer(() =>
            {
                scheduler = scheduler ?? Scheduler.Default;
                var until = scheduler.Now + (timeout ?? TimeSpan.Zero);
                IObservable<T> attempt = null;
                attempt = observable.Catch<T, Exception>(e =>
                    timeout.HasValue && scheduler.Now + (delay ?? TimeSpan.Zero) > until
                        ? Observable.Throw<T>(e)
                        : delay.HasValue
                            ? Observable.Timer(delay.Value, scheduler).SelectMany(_ => attempt)
                            : Observable.Defer(() => attempt));
                return attempt;
            });
        }

        /// <summary>
        /// For each value the predicate chooses the next sequence: then when true, else the value
        /// itself.
        /// </summary>
        public static IObservable<T> OperatorIf<T>(this IObservable<T> observable, Func<T, bool> predicate,
            IObservable<T> then)
        {
            return observable.SelectMany(x => predicate(x) ? then : Observable.Return(x));
        }

        public static IObservable<TResult> OperatorIf<T, TResult>(this IObservable<T> observable,
            Func<T, bool> predicate, IObservable<TResult> then, IObservable<TResult> otherwise)
        {
            return observable.SelectMany(x => predicate(x) ? then : otherwise);
        }

        /// <summary>
        /// Applies then when the condition holds, otherwise otherwise (or nothing).
        /// </summary>
        public static T OperatorIf<T>(this T value, bool condition, Func<T, T> then, Func<T, T> otherwise = null)
        {
            return condition ? then(value) : otherwise != null ? otherwise(value) : value;
        }

        /// <summary>
        /// Serves the value from the cache under the key until it expires, and fetches it otherwise.
        /// </summary>
        public static IObservable<T> Cache<T>(this IObservable<T> observable, string key,
            DateTimeOffset? absoluteExpiration, ICachingService cachingService) where T : class
        {
            return cachingService.GetOrFetchObject(key, observable, absoluteExpiration);
        }
    }
}
