/*
 * Gives the rest of the app lazy access to the foreground activity's Android audio and power
 * system services, plus a reactive application-state value. The top activity is resolved from the
 * MvvmCross container on first use and cached, and the AudioManager and PowerManager getters then
 * ask that activity for their service once and keep it. Wake-lock acquire and release run on the
 * activity's UI thread, create the proximity wake lock on demand, and log a warning rather than
 * throw on failure. Setting AppState pushes the new value to every subscriber of
 * OnAppStateChanged.
 */
using System;
using System.Reactive.Subjects;
using Android.Media;
using Android.OS;
using quadaRa.Core.Common;
using MvvmCross.Platforms.Android;
using quadaRa.Core.Models.Logger;
using LogLevel = quadaRa.Core.Models.Logger.LogLevel;

namespace quadaRa.Droid.Services.ActivityHelper
{
    public class ActivityHelperService : IActivityHelperService
    {
        /// <summary>
        /// Cached after the first successful container lookup; while it stays null, each
        /// TopActivity read retries the lookup.
        /// </summary>
        private IMvxAndroidCurrentTopActivity _androidCurrentTopActivity;
        private AudioManager _audioManager;
        
        private PowerManager _powerManager;
         
        /// <summary>
        /// A BehaviorSubject replays its latest value to new subscribers, so anyone subscribing
        /// before AppState is first set receives Background at once.
        /// </summary>
        private readonly BehaviorSubject<ApplicationState> _onAppStateChangedSubject = new BehaviorSubject<ApplicationState>(ApplicationState.Background);
        /// <summary>
        /// Held separately from the subject's seed value; until AppState is first assigned, the
        /// getter returns the enum's default rather than the value the subject replays.
        /// </summary>
        private ApplicationState _appState;

        private IMvxAndroidCurrentTopActivity TopActivity
        {
            get
            {
                if (_androidCurrentTopActivity == null)
                {
                    if (!MvvmCross.Mvx.IoCProvider.TryResolve(out _androidCurrentTopActivity))
                    {
                        System.Console.WriteLine($"cannot find {nameof(IMvxAndroidCurrentTopActivity)}");
                    }
                }
                return _androidCurrentTopActivity;
            }
        }
        
        public AudioManager AudioManager
        {
            get
            {
                try
                {
                    // The service is looked up only once; while no top activity exists the getter
                    // returns null and the next read tries again.
                    if (_audioManager == null && TopActivity != null)
                        _audioManager = (AudioManager) TopActivity.Activity.GetSystemService(global::Android.Content.Context.AudioService);
                }
                catch (NullReferenceException e)
                {
                    MvvmCross.Mvx.IoCProvider.Resolve<Core.Services.Logger.ILogger>().Log("Cannot resolve AudioManager (NullReferenceException)", LogLevel.Error);
                }
                return _audioManager;
            }
        }
        public PowerManager PowerManager
        {
            get
            {
                try
                {
                    // Same lazy lookup as the audio manager: null is returned while no top
                    // activity is available.
                    if (_powerManager == null && TopActivity != null)
                        _powerManager = (PowerManager) TopActivity.Activity.GetSystemService(global::Android.Content.Context.PowerService);
                }
                catch (NullReferenceException e)
                {
                    MvvmCross.Mvx.IoCProvider.Resolve<Core.Services.Logger.ILogger>().Log("Cannot resolve PowerManager (NullReferenceException)", LogLevel.Error);
                }
                return _powerManager;
            }
        }

        /// <summary>
        /// Created once by EnsureWakeLockAvailable and reused for every later acquire and release.
        /// </summary>
        private PowerManager.WakeLock WakeLock { get; set; }

        public IObservable<ApplicationState> OnAppStateChanged => _onAppStateChangedSubject;

        public ApplicationState AppState
        {
            get => _appState;
            // Every assignment is published, even an unchanged value, so subscribers can see the
            // same state twice in a row.
            set
            {
                _appState = value;
                _onAppStateChangedSubject.OnNext(_appState);
            }
        }

        public ActivityHelperService()
        {
        }


        /// <summary>
        /// Does nothing when the power manager cannot be obtained, leaving WakeLock null.
        /// </summary>
        public void EnsureWakeLockAvailable()
        {
            if (PowerManager != null && WakeLock == null)
            {
                // A proximity wake lock turns the screen off while something is near the sensor,
                // as when a phone is held to the ear; OnAfterRelease lights the screen again when
                // the lock is released.
                WakeLock = PowerManager.NewWakeLock(WakeLockFlags.ProximityScreenOff | WakeLockFlags.OnAfterRelease, nameof(ActivityHelperService));
                // Not reference counted, so one Release undoes any number of Acquire calls.
                WakeLock.SetReferenceCounted(false);
            }
        }

        public void AcquireWakeLock()
        {
            // Window flags must be changed on the UI thread; with no top activity the call does
            // nothing.
            TopActivity?.Activity?.RunOnUiThread(() =>
            {
                try
                {
                    TopActivity.Activity.Window?.AddFlags(global::Android.Views.WindowManagerFlags.AllowLockWhileScreenOn | global::Android.Views.WindowManagerFlags.KeepScreenOn);
                    // If the wake lock cannot be created, WakeLock is still null and the next line
                    // throws, which the catch below turns into a warning log.
                    EnsureWakeLockAvailable();
                    WakeLock.Acquire();
                }
                catch (Exception e)
                {
                    MvvmCross.Mvx.IoCProvider.Resolve<Core.Services.Logger.ILogger>().Log($"Acquiring WakeLock Error: {e.Message}\n{e.StackTrace}", LogLevel.Warning);
                }
                
            });
        }

        public void ReleaseWakeLock()
        {
            TopActivity?.Activity?.RunOnUiThread(() =>
            {
                try
                {
                    // Releasing a lock that is not held throws on Android, hence the IsHeld check.
                    if (WakeLock != null && WakeLock.IsHeld)
                        WakeLock?.Release();
                    
                    // Removes the lock-while-screen-on flag that AcquireWakeLock set, and keeps
                    // the keep-screen-on flag.
                    TopActivity?.Activity?.Window?.ClearFlags(global::Android.Views.WindowManagerFlags.AllowLockWhileScreenOn);
                    TopActivity?.Activity?.Window?.AddFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn);
                }
                catch (Exception e)
                {
                    MvvmCross.Mvx.IoCProvider.Resolve<Core.Services.Logger.ILogger>().Log($"Releasing WakeLock Error: {e.Message}\n{e.StackTrace}", LogLevel.Warning);
                }
            });
        }

        /// <summary>
        /// Silently ignored when no AudioManager can be obtained.
        /// </summary>
        public void SetAudioMode(Mode mode)
        {
            if (AudioManager != null)
                AudioManager.Mode = mode;
        }

        public void SetSpeakerPhone(bool on)
        {
          if(AudioManager != null)
                AudioManager.SpeakerphoneOn = on;
        }
    }
}
