/*
 * Declares Android-side operations for tracking application state with change notifications,
 * setting audio mode and speakerphone, and acquiring or releasing a wake lock.
 */
using Android.Media;
using quadaRa.Core.Common;
using System;

namespace quadaRa.Droid.Services.ActivityHelper
{
    public interface IActivityHelperService
    {
        ApplicationState AppState { get; set; }

        void SetAudioMode(Mode mode);

        void SetSpeakerPhone(bool on);

        void AcquireWakeLock();

        void ReleaseWakeLock();

        IObservable<ApplicationState> OnAppStateChanged { get;}
    }
}
