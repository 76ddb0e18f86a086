// Stand-in for the Android half of Xamarin.Essentials' Platform (Init and OnRequestPermissionsResult),
// which takes Android types. The rest of Essentials is stubs/Xamarin.Essentials, whose permission
// requests go to the phone through EssentialsHost, so no request waits here for a result.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
