/*
 * Declares key-value string storage, where Get may return null for a key.
 */
namespace quadaRa.Core.Services.Settings
{
    public interface ILegacyStore
    {
        string? Get(string key);
        void Set(string key, string value);

    }
}
