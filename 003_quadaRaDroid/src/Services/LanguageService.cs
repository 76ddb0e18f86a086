using System.IO;
using Android.App;
using Java.Util;
using quadaRa.Core.Services;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// The texts of each language are the asset Lang/lang.&lt;code&gt;.json, the same file the boot
    /// receiver reads.
    /// </summary>
    public class LanguageService : ILanguageService
    {
        /// <summary>
        /// German for a German device locale, English for every other.
        /// </summary>
        public SupportedLanguage GetSystemLanguage()
        {
            return Locale.Default.Language == SupportedLanguage.German.GetLanguageCode()
                ? SupportedLanguage.German
                : SupportedLanguage.English;
        }

        public string GetLanguageJson(SupportedLanguage lang)
        {
            using (var reader = new StreamReader(Application.Context.Assets.Open($"Lang/lang.{lang.GetLanguageCode()}.json")))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
