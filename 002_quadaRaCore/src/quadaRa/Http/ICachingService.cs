/*
 * Declares cache operations that return observables: reads that fall back to a fetch, inserts that
 * signal completion with Unit, and calls that clear either the whole cache, optionally including
 * persisted entries, or a single key.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace quadaRa.Http
{
    /// <summary>
    /// Keeps fetched objects in memory (or, with the Persist methods, in the preferences) until
    /// their absolute expiration.
    /// </summary>
    public interface ICachingService
    {
        /// <summary>
        /// The two overloads differ only in taking the fetch as a task factory or as an observable.
        /// </summary>
        IObservable<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) where T : class;
        IObservable<T> GetOrFetchObject<T>(string key, IObservable<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) where T : class;
        /// <summary>
        /// Only this persisted variant takes hardReload.
        /// </summary>
        IObservable<T> GetOrFetchObjectPersist<T>(string key, IObservable<T> fetchFunc, DateTimeOffset? absoluteExpiration = null, bool hardReload = false) where T : class;
        IObservable<Unit> Insert<T>(string key, T data, DateTimeOffset? absoluteExpiration = null) where T : class;
        IObservable<Unit> InsertPersist<T>(string key, T data, DateTimeOffset? absoluteExpiration = null) where T : class;
        void InvalidateAll(bool alsoPersisted = false);
        void Vacuum(bool alsoPersisted = false);
        void ClearWithKey(string key);
    }
}
