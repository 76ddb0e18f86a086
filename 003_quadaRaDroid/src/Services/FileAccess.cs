using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using quadaRa.Core.Services;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// Files live in the app's private files folder; assets are read from the APK, where a WebView
    /// reaches them under file:///android_asset/.
    /// </summary>
    public class FileAccess : BaseFileAccess
    {
        private const string AssetUrl = "file:///android_asset/";

        protected override string BasePath => Application.Context.FilesDir.AbsolutePath;

        /// <summary>
        /// Asset paths relative to the asset root, for example "Ringtones/Klingelton1.wav".
        /// </summary>
        public override IEnumerable<string> GetAssetFilePaths(string folder, string fileType)
        {
            return Application.Context.Assets.List(folder)
                .Where(name => name.EndsWith("." + fileType, StringComparison.OrdinalIgnoreCase))
                .Select(name => folder + "/" + name)
                .ToList();
        }

        public override string GetAssetFilePath(string path)
        {
            return AssetUrl + path;
        }
    }
}
