/*
 * Implements the secure key-value store by forwarding each asynchronous get and set straight to
 * Xamarin.Essentials SecureStorage.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace quadaRa.Core.Services.Settings;

public class SecureStore : ISecureStore
{
    public Task<string> Get(string key) => SecureStorage.GetAsync(key);

    public Task Set(string key, string value) => SecureStorage.SetAsync(key, value);
}
