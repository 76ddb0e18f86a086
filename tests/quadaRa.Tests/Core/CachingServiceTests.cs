/*
 * Checks the caching service's expiry and key clearing with a fetch that counts its calls, then
 * runs many concurrent fetches and persisted inserts on one service and counts whether every
 * persisted entry survives. Each test registers the core services first through
 * CoreTestSetup.Register. Both belong to the "Core" collection, so xUnit does not run them at the
 * same time as other tests in that collection.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using quadaRa.Core.Services.Caching;
using Xunit;

namespace quadaRa.Tests.Core
{
    [Collection("Core")]
    public class CachingServiceTests
    {
        [Fact]
        public void CachedObjectIsServedUntilItExpiresOrItsKeyIsCleared()
        {
            CoreTestSetup.Register();
            var cache = new CachingService();
            var fetches = 0;
            Func<Task<string>> fetch = () => Task.FromResult("value " + Interlocked.Increment(ref fetches));

            Assert.Equal("value 1", cache.GetOrFetchObject("key", fetch, DateTimeOffset.Now.AddHours(1)).Wait());
            Assert.Equal("value 1", cache.GetOrFetchObject("key", fetch, DateTimeOffset.Now.AddHours(1)).Wait());

            cache.ClearWithKey("key");
            // The entry now expires 50 ms from now, so after the 100 ms sleep it is stale: the
            // next call fetches again and the counter reaches 3.
            Assert.Equal("value 2", cache.GetOrFetchObject("key", fetch, DateTimeOffset.Now.AddMilliseconds(50)).Wait());
            Thread.Sleep(100);
            Assert.Equal("value 3", cache.GetOrFetchObject("key", fetch, DateTimeOffset.Now.AddHours(1)).Wait());

            // The observable form fetches only for a missing or expired entry.
            Assert.Equal("value 3", cache.GetOrFetchObject("key", Observable.Return("other"), null).Wait());
            // "key" still holds "value 3", so the observable is ignored there, while the unused
            // key "fresh" takes the observable's value.
            Assert.Equal("other", cache.GetOrFetchObject("fresh", Observable.Return("other"), null).Wait());
        }

        [Fact]
        public async Task ConcurrentFetchesAndPersistedInsertsNeitherThrowNorLoseAnEntry()
        {
            CoreTestSetup.Register();
            var cache = new CachingService();
            cache.Vacuum(true);
            var hour = DateTimeOffset.Now.AddHours(1);

            await Task.WhenAll(Enumerable.Range(0, 400).Select(async i =>
            {
                await cache.GetOrFetchObject("key" + i, () => Task.FromResult("value"), hour);
                // Each task also reads the previous index's key, so task i and task i+1 race on
                // "key"+i for every i from 0 to 398.
                await cache.GetOrFetchObject("key" + (i - 1), () => Task.FromResult("value"), hour);
                await cache.GetOrFetchObjectPersist("persisted" + i, Observable.Return("value"), hour);
            }));

            // Reading back with a different observable shows what was stored: a lost persisted
            // entry would be fetched again as "fetched again" and bring the count below 400.
            var stored = Enumerable.Range(0, 400).Count(i =>
                cache.GetOrFetchObjectPersist("persisted" + i, Observable.Return("fetched again"), hour).Wait() == "value");
            Assert.Equal(400, stored);
        }
    }
}
