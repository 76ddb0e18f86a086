/*
 * Declares reading the app's current version information as a single VersionInfo value.
 */
using quadaRa.Core.Models.Settings;

namespace quadaRa.Core.Services
{
    public interface IVersionService
    {
        VersionInfo GetCurrentVersion();
    }
}
