using Android.Views;
using MvvmCross.Platforms.Android;
using quadaRa.Core.Services;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// Full screen hides the status and navigation bars of the top activity (immersive, so a swipe
    /// shows them for a moment); Normal shows them again.
    /// </summary>
    public class PresentationService : IPresentationService
    {
        private const SystemUiFlags FullScreenFlags = SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.ImmersiveSticky;

        private readonly IMvxAndroidCurrentTopActivity _topActivity;

        public PresentationService(IMvxAndroidCurrentTopActivity topActivity)
        {
            _topActivity = topActivity;
        }

        public void ChangeTo(Presentation presentation)
        {
            var activity = _topActivity.Activity;
            // Window flags may only be changed on the UI thread.
            activity?.RunOnUiThread(() =>
            {
                if (presentation == Presentation.FullScreen)
                {
                    activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)FullScreenFlags;
                    activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
                }
                else
                {
                    activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Visible;
                    activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                }
            });
        }
    }
}
