// Stand-in for Xamarin.Essentials' SecureStorage: values kept in a file of the app's data folder that
// only the user may read (the phone keeps them encrypted in its key store).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly KeyValueFile Store = new KeyValueFile("securestorage.json", true);

        /// <summary>
        /// Null when the key has no value.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
