// Stand-in for Xamarin.Essentials' FileSystem: the app's folders on this machine. The data folder is
// QUADARA_DATA_DIR when that variable is set, else "quadaRa" under the user's local application data.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public const string DataDirectoryVariable = "QUADARA_DATA_DIR";

        /// <summary>
        /// The app's private data folder; created on first use.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(DataDirectoryVariable);
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolderOption.Create), "quadaRa");
                return Directory.CreateDirectory(folder).FullName;
            }
        }

        /// <summary>
        /// Files the app may lose at any time; a folder inside the data folder.
        /// </summary>
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }
}
