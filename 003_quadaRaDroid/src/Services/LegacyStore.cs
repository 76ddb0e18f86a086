/*
 * Stores string key-value pairs in a private SharedPreferences file named
 * meltenex_app_preferences. Get returns null for a missing key, and Set writes the value and
 * commits it synchronously.
 */
using Android.App;
using Android.Content;
using quadaRa.Core.Services.Settings;

namespace quadaRa.Droid.Services
{
    public class LegacyStore : ILegacyStore
    {
        const string PreferencesKey = "meltenex_app_preferences";

        static ISharedPreferences GetPreferenceEditor()
        {
            return Application.Context.GetSharedPreferences(PreferencesKey, FileCreationMode.Private);
        }

        public string Get(string key)
        {
            var prefs = GetPreferenceEditor();
            var result = prefs.GetString(key, null);
            return result;
        }

        public void Set(string key, string value)
        {
            var prefs = GetPreferenceEditor();
            var editor = prefs.Edit();
            editor.PutString(key, value);
            editor.Commit();
            editor.Apply();
        }
    }
}
