/*
 * Declares asynchronous string storage by key, read with Get and written with Set.
 */
using System.Threading.Tasks;

namespace quadaRa.Core.Services.Settings
{
    public interface ISecureStore
    {
        Task<string> Get(string key);
        Task Set(string key, string value);
    }
}
