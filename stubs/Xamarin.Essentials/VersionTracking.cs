// Stand-in for Xamarin.Essentials' VersionTracking: the version of the program that runs the app on
// this machine, and the versions it has run before (kept in Preferences).
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";

        private static System.Version Version =>
            (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version ?? new System.Version(1, 0);

        public static string CurrentVersion => $"{Version.Major}.{Version.Minor}.{System.Math.Max(Version.Build, 0)}";

        public static string CurrentBuild => System.Math.Max(Version.Revision, 0).ToString();

        /// <summary>
        /// Records the current version and build among those the app has run.
        /// </summary>
        public static void Track()
        {
            Remember(VersionsKey, CurrentVersion);
            Remember(BuildsKey, CurrentBuild);
        }

        private static void Remember(string key, string value)
        {
            var seen = Preferences.Get(key, "").Split('|', System.StringSplitOptions.RemoveEmptyEntries);
            if (!seen.Contains(value))
                Preferences.Set(key, string.Join("|", seen.Append(value)));
        }
    }
}
