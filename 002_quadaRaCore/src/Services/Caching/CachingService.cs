/*
 * Caches fetched objects by key in two stores. The in-memory store serves GetOrFetchObject and
 * Insert. The persisted store lives in Preferences as a single JSON dictionary, is read on first
 * use, and is written back after each InsertPersist. Each entry carries an optional absolute
 * expiration. Every access to either dictionary takes its Lock(true).
 */
using quadaRa.Core.Common;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using Xamarin.Essentials;
using MvvmCross;
using Newtonsoft.Json;
using quadaRa.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;

namespace quadaRa.Core.Services.Caching
{
    public class CachingService : ICachingService
    {
        /// <summary>
        /// The whole persisted dictionary is stored as one JSON string under this key.
        /// </summary>
        private const string CacheKey = "meltenex_app_cache";

        private readonly Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)> _cache = new Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)>();

        /// <summary>
        /// Null until ReadCache first loads it.
        /// </summary>
        private Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)> _persistanceCache;

        /// <summary>
        /// The lookup runs under the lock, but the fetch runs outside it, so concurrent callers for
        /// the same key may each fetch.
        /// </summary>
        public IObservable<T> GetOrFetchObject<T>(string key, Func<System.Threading.Tasks.Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) where T : class
        {
            return Observable.FromAsync(async () =>
            {
                using (_cache.Lock(true))
                {
                    if (_cache.TryGetValue(key, out var value))
                    {
                        // Here an entry without an expiration never goes stale.
                        if (!value.AbsoluteExpiration.HasValue || DateTime.Now <= value.AbsoluteExpiration.Value)
                        {
                            return (T)value.Data;
                        }
                    }
                }

                var data = await fetchFunc();

                using var _ = _cache.Lock(true);
                // The key is checked again because another caller may have stored it while this
                // one was fetching.
                if (!_cache.ContainsKey(key))
                {
                    _cache.Add(key, (absoluteExpiration, data));
                }
                else
                {
                    var cacheItem = _cache[key];
                    if (cacheItem.AbsoluteExpiration.HasValue && DateTime.Now > cacheItem.AbsoluteExpiration.Value)
                    {
                        _cache[key] = (absoluteExpiration, data);
                    }
                    else
                    {
                        // A still-valid value stored meanwhile wins over the fresh data, so
                        // concurrent callers get the same object.
                        data = (T)cacheItem.Data;
                    }
                }

                return data;
            }, Schedulers.TaskPool);
        }

        public IObservable<T> GetOrFetchObject<T>(string key, IObservable<T> fetchFunc, DateTimeOffset? absoluteExpiration = null) where T : class
        {
            return Observable.Start(() =>
            {
                using var _ = _cache.Lock(true);
                if (_cache.TryGetValue(key, out var value))
                {
                    // Unlike the Task overload, an entry without an expiration counts as a miss
                    // here and is fetched again.
                    return value.AbsoluteExpiration.HasValue && DateTime.Now <= value.AbsoluteExpiration.Value
                        ? (T)value.Data
                        : null;
                }

                return null;
            }, Schedulers.TaskPool).SelectMany(v =>
            {
                if (v is null)
                {
                    // Each value fetchFunc emits is inserted before it is passed on, so a sequence
                    // of several values leaves the last one cached.
                    return fetchFunc.SelectMany(x => Insert(key, x, absoluteExpiration).Select(_ => x));
                }

                return Observable.Return(v);
            });
        }

        /// <summary>
        /// hardReload skips the lookup, so the value is always fetched and the persisted entry
        /// overwritten.
        /// </summary>
        public IObservable<T> GetOrFetchObjectPersist<T>(string key, IObservable<T> fetchFunc, DateTimeOffset? absoluteExpiration = null, bool hardReload = false) where T : class
        {
            return Observable.Start(() =>
            {
                if (_persistanceCache == null)
                {
                    _persistanceCache = ReadCache();
                }
            }, Schedulers.TaskPool).Select(_ =>
            {
                using var __ = _persistanceCache.Lock(true);
                if (!hardReload && _persistanceCache.TryGetValue(key, out var value))
                {
                    return value.AbsoluteExpiration.HasValue && DateTime.Now <= value.AbsoluteExpiration.Value
                        ? ConvertTo<T>(value.Data)
                        : null;
                }

                return null;
            }).SelectMany(v =>
            {
                if (v is null)
                {
                    return fetchFunc.SelectMany(x => InsertPersist(key, x, absoluteExpiration).Select(_ => x));
                }

                return Observable.Return(v);
            });
        }

        /// <summary>
        /// After a JSON round trip a list comes back as a JArray and is converted to T; anything
        /// else is cast as it is.
        /// </summary>
        T ConvertTo<T>(object dataInput)
        {
            if (dataInput is JArray jArray)
            {
                return jArray.ToObject<T>();
            }
            else
                return (T)dataInput;
        }

        /// <summary>
        /// Stores the value whether or not the key already exists, replacing any old entry with its
        /// expiration.
        /// </summary>
        public IObservable<Unit> Insert<T>(string key, T data, DateTimeOffset? absoluteExpiration = null) where T : class
        {
            return Observable.Start(() =>
            {
                using var _ = _cache.Lock(true);
                if (!_cache.ContainsKey(key))
                {
                    _cache.Add(key, (absoluteExpiration, data));
                    return;
                }

                _cache[key] = (absoluteExpiration, data);
            }, Schedulers.TaskPool);
        }

        /// <summary>
        /// Expects _persistanceCache to be loaded already. The whole dictionary is serialized and
        /// saved to Preferences after every insert.
        /// </summary>
        public IObservable<Unit> InsertPersist<T>(string key, T data, DateTimeOffset? absoluteExpiration = null) where T : class
        {
            return Observable.Start(() =>
            {
                using var _ = _persistanceCache.Lock(true);
                if (!_persistanceCache.ContainsKey(key))
                {
                    _persistanceCache.Add(key, (absoluteExpiration, data));
                    return;
                }

                _persistanceCache[key] = (absoluteExpiration, data);
            }, Schedulers.TaskPool).Select(u =>
            {
                using var _ = _persistanceCache.Lock(true);
                SaveCache(_persistanceCache);
                return u;
            });
        }

        /// <summary>
        /// Removes only expired entries; entries without an expiration stay.
        /// </summary>
        public void InvalidateAll(bool alsoPersisted = false)
        {
            using (var _ = _cache.Lock(true))
            {
                foreach (var key in _cache.Keys.ToArray())
                {
                    var value = _cache[key];
                    if (value.AbsoluteExpiration.HasValue && DateTime.Now > value.AbsoluteExpiration.Value)
                    {
                        _cache.Remove(key);
                    }
                }
            }

            if (alsoPersisted)
            {
                // Loaded on first use, as in GetOrFetchObjectPersist.
                _persistanceCache ??= ReadCache();
                using var _ = _persistanceCache.Lock(true);
                // The dictionary is rebuilt from Preferences, pruned of expired entries, then
                // saved back.
                _persistanceCache = ReadCache();
                foreach (var key in _persistanceCache.Keys.ToArray())
                {
                    var item = _persistanceCache[key];
                    if (item.AbsoluteExpiration.HasValue && DateTime.Now > item.AbsoluteExpiration.Value)
                    {
                        _persistanceCache.Remove(key);
                    }
                }
                SaveCache(_persistanceCache);
            }
        }

        /// <summary>
        /// Empties the in-memory store and, when asked, the persisted store, saving the empty
        /// dictionary.
        /// </summary>
        public void Vacuum(bool alsoPersisted = false)
        {
            using (var _ = _cache.Lock(true))
            {
                _cache.Clear();
            }

            if (alsoPersisted)
            {
                // Loaded on first use, as in GetOrFetchObjectPersist.
                _persistanceCache ??= ReadCache();
                using var _ = _persistanceCache.Lock(true);
                _persistanceCache.Clear();
                SaveCache(_persistanceCache);
            }
        }

        /// <summary>
        /// Touches only the in-memory store; a persisted entry under the same key stays.
        /// </summary>
        public void ClearWithKey(string key)
        {
            using (var _ = _cache.Lock(true))
            {
                _cache.Remove(key);
            }
        }

        private static Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)> ReadCache()
        {
            var cacheString = Preferences.Get(CacheKey, "");
            Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)> cache = null;
            try
            {
                cache = JsonConvert
                    .DeserializeObject<Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)>>(cacheString);
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILogger>().Log($"Cache is corrupt!\n{e}", Models.Logger.LogLevel.Error);
            }

            // A missing, empty or corrupt stored string yields an empty dictionary, so callers
            // never get null.
            return cache ?? new Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)>();
        }

        private static void SaveCache(Dictionary<string, (DateTimeOffset? AbsoluteExpiration, object Data)> persistanceCache)
        {
            var cacheString = JsonConvert.SerializeObject(persistanceCache);
            Preferences.Set(CacheKey, cacheString);
        }
    }
}
