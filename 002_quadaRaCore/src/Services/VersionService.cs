/*
 * Returns the installed app's build and version as a VersionInfo, calling VersionTracking.Track on
 * every request before the values are read.
 */
using quadaRa.Core.Models.Settings;
using Xamarin.Essentials;

namespace quadaRa.Core.Services
{
    public class VersionService : IVersionService
    {
        public VersionInfo GetCurrentVersion()
        {
            VersionTracking.Track();
            var version = new VersionInfo(VersionTracking.CurrentBuild, VersionTracking.CurrentVersion);

            return version;
        }
    }
}
