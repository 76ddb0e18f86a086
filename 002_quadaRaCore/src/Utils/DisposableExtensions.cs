using System;
using System.Reactive.Disposables;
using System.Threading;

namespace quadaRa.Core.Utils
{
    /// <summary>
    /// Ties the lifetime of a disposable to an owner: it is disposed together with the owner, or,
    /// under a key or in a SerialDisposable, when the next one replaces it.
    /// </summary>
    public static class DisposableExtensions
    {
        public static T DependsOn<T>(this T disposable, CompositeDisposable target) where T : IDisposable
        {
            target.Add(disposable);
            return disposable;
        }

        public static T DependsOn<T>(this T disposable, SerialDisposable target) where T : IDisposable
        {
            target.Disposable = disposable;
            return disposable;
        }

        public static T DependsOn<T>(this T disposable, IDisposer target) where T : IDisposable
        {
            target.DisposeMeToo(disposable);
            return disposable;
        }

        public static T DependsOn<T>(this T disposable, IAdvancedDisposer target, object key) where T : IDisposable
        {
            target.KeepOnlyOne(disposable, key);
            return disposable;
        }

        /// <summary>
        /// Disposes the disposable when the token is cancelled.
        /// </summary>
        public static T DependsOn<T>(this T disposable, CancellationToken target) where T : IDisposable
        {
            target.Register(disposable.Dispose);
            return disposable;
        }

        public static IDisposable Combine(this IDisposable disposable, IDisposable other)
        {
            return new CompositeDisposable(disposable, other);
        }

        public static void DisposeIfDisposable(this object value)
        {
            (value as IDisposable)?.Dispose();
        }
    }
}
