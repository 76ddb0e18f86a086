// Stand-in for Xamarin.Essentials' Preferences: string settings kept in the app's data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly KeyValueFile Store = new KeyValueFile("preferences.json", false);

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static void Set(string key, string value) => Store.Set(key, value);
    }
}
