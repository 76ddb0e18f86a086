/*
 * Vibrates the device for short feedback: a one-second pulse for success and a buzz-pause-buzz
 * pattern for alerts. The vibrator is fetched from the current top activity on each call, and the
 * SDK level decides between the VibrationEffect API of Android 8.0 and later and the older
 * duration and pattern overloads.
 */
using Android.Content;
using Android.OS;
using MvvmCross.Platforms.Android;
using quadaRa.Core.Services;

namespace quadaRa.Droid.Services
{
    public class VibrationService : Core.Services.IVibrationService
    {
        private readonly IMvxAndroidCurrentTopActivity _currentAndroidActivity;
        /// <summary>
        /// Alternating off and on times in milliseconds: wait 0, buzz 100, pause 100, buzz 100.
        /// </summary>
        private readonly long[] _alertVibrationPattern = {0, 100, 100, 100};

        public VibrationService(IMvxAndroidCurrentTopActivity currentAndroidActivity)
        {
            _currentAndroidActivity = currentAndroidActivity;
        }

        public void Vibrate(VibrationType vibrationType = VibrationType.Success)
        {
            var vibrator = (Vibrator) _currentAndroidActivity.Activity.GetSystemService(Context.VibratorService);
            // Without a vibrator service the call does nothing.
            if (vibrator == null)
                return;

            switch (vibrationType)
            {
                case VibrationType.Alert:
                    VibrateAlert(vibrator);
                    break;
                case VibrationType.Success:
                    VibrateSuccess(vibrator);
                    break;
            }
        }


        private void VibrateSuccess(Vibrator vibrator)
        {
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                // Amplitude -1 is VibrationEffect.DEFAULT_AMPLITUDE, the device's default
                // strength.
                vibrator.Vibrate(VibrationEffect.CreateOneShot(1000, -1));
            }
            else
            {
                vibrator.Vibrate(1000);
            }
        }


        private void VibrateAlert(Vibrator vibrator)
        {
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                // Repeat index -1 plays the pattern once instead of looping it.
                vibrator.Vibrate(VibrationEffect.CreateWaveform(_alertVibrationPattern, -1));
            }
            else
            {
                vibrator.Vibrate(_alertVibrationPattern, -1);
            }
        }
    }
}
