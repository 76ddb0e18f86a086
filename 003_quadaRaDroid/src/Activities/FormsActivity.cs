/*
 * Hosts the Xamarin.Forms app inside an MvvmCross Android activity and ties the Android lifecycle
 * callbacks to app services. OnCreate initialises Forms and Essentials, then crash reporting. It
 * resolves services from the IoC container, starts Firebase and a push token update, takes a Wi-Fi
 * multicast lock and subscribes to quit messages. OnStop, OnRestart and OnResume move the shared
 * app state between Background, Inactive and Active, and they switch background execution on or
 * off. OnStart and OnNewIntent pass notification actions carried in the intent to the push
 * service. The SplashScreen launcher starts this activity and then runs the MvvmCross app start.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;

using Firebase;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;

using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Exceptions;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Forms.Platforms.Android.Views;

using FFImageLoading;
using quadaRa.Core;
using quadaRa.Core.Common;
using quadaRa.Core.Utils;
using quadaRa.Core.Messages;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Droid.Background;
using quadaRa.Droid.Services.ActivityHelper;
using quadaRa.Droid.Services.PushNotification;
using Notification = quadaRa.Core.Services.PushNotification.Notification;
using IPushNotificationService = quadaRa.Droid.Services.PushNotification.IPushNotificationService;

namespace quadaRa.Droid.Activities
{
    /// <summary>
    /// Declaring orientation and screen size changes keeps the activity alive on rotation instead
    /// of recreating it, so the setup in OnCreate does not run again. MainLauncher is false because
    /// SplashScreen is the entry point.
    /// </summary>
    [Activity(
        Label = "galrero",
        Icon = "@drawable/galreRo_Android_Icon",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        MainLauncher = false,
        HardwareAccelerated = true,
        Theme = "@style/MELTENEXTheme")]
    public class FormsActivity : MvxFormsAppCompatActivity<Setup, CoreApp, App>
    {
        ILogger                 _logger;
        IMvxMessenger           _mvxMessenger;
        ISettingsService        _settingsService;
        IActivityHelperService  _activityHelperService;
        IPushNotificationService    _pushNotificationService;
        IBackgroundService      _backgroundService;
        /// <summary>
        /// The token must stay referenced: MvvmCross messenger subscriptions are weak by default,
        /// so losing the token would end the quit-message handling.
        /// </summary>
        MvxSubscriptionToken    _quitAppSubscription;
        /// <summary>
        /// Acquired in OnCreate and released in OnDestroy. While it is held, the Wi-Fi radio passes
        /// multicast packets to the app.
        /// </summary>
        Android.Net.Wifi.WifiManager.MulticastLock  _multicastLock;
        /// <summary>
        /// Resolves the logger lazily and caches it. If none is registered yet, for example before
        /// MvvmCross setup has run, TryResolve leaves _logger null and a LogCat logger is created
        /// and cached instead.
        /// </summary>
        ILogger Logger => _logger ?? (Mvx.IoCProvider.TryResolve(out _logger) ? _logger : (_logger = new LogCat()));

        public FormsActivity()
        {
            Android.Util.Log.Debug("meltenex", "creating FormsActivity");
        }

        /// <summary>
        /// Tells the MvvmCross Forms base class that resources live in the assembly containing
        /// Setup.
        /// </summary>
        protected override System.Reflection.Assembly GetResourceAssembly()
        {
            return typeof(Setup).Assembly;
        }
        protected override void OnCreate(Bundle bundle)
        {
            // Any failure during setup is logged and not rethrown, so the activity keeps running
            // even if some services were never resolved.
            try
            {
                // Forms is initialised before base.OnCreate, which sets up the Forms application
                // through MvvmCross.
                Xamarin.Forms.Forms.Init(this, bundle);
                Logger.Log("Droid Lifecycle - OnCreate", LogLevel.Debug, category: LogCategory.LifeCycle);
                base.OnCreate(bundle);

                Xamarin.Essentials.Platform.Init(this, bundle);

                InitCrashReporting();

                Window?.AddFlags(WindowManagerFlags.KeepScreenOn);

                Logger.Log($"FormsActivitiy OnCreate successful", LogLevel.Info);
                // Services are resolved only after base.OnCreate, once MvvmCross setup has
                // registered them.
                _mvxMessenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                _settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
                _backgroundService = Mvx.IoCProvider.Resolve<IBackgroundService>();
                _pushNotificationService = Mvx.IoCProvider.Resolve<IPushNotificationService>();
                _activityHelperService = Mvx.IoCProvider.Resolve<IActivityHelperService>();
                Mvx.IoCProvider.Resolve<ICallManager>().Initialize();

                // The empty Subscribe only starts the update stream, and the returned subscription
                // is not kept.
                Mvx.IoCProvider.Resolve<FcmPushNotificationInfoService>().OnUpdate().Subscribe();

                // Firebase is initialised before the token update so that the push service finds
                // an initialised Firebase app.
                FirebaseApp.InitializeApp(this);
                _pushNotificationService.UpdateToken(null);

                AcquireWifiMulticastLock();

                _quitAppSubscription = _mvxMessenger.Subscribe<QuitAppMessage>(_ => QuitApp());
            }
            catch (Exception ex)
            {
                Logger.Log("Crash in FormsActivity OnCreate", LogLevel.Error, category: LogCategory.LifeCycle);
                Logger.LogException(ex, category: LogCategory.LifeCycle);
            }
        }

        /// <summary>
        /// By default the multicast lock is reference counted, so the single Acquire here is
        /// balanced by the single Release in OnDestroy.
        /// </summary>
        void AcquireWifiMulticastLock()
        {
            Android.Net.Wifi.WifiManager wifi = (Android.Net.Wifi.WifiManager)BaseContext.GetSystemService(Context.WifiService);
            _multicastLock = wifi.CreateMulticastLock("lock");
            _multicastLock.Acquire();
        }

        /// <summary>
        /// Set by QuitApp so that the next OnStop deinitialises the background service instead of
        /// activating it. OnStop resets it afterwards.
        /// </summary>
        bool _dontStartBackgroundService;
        void QuitApp()
        {
            _dontStartBackgroundService = true;
            // From API 21 the activity is finished and its task removed from recents in one call.
            // Older versions finish this activity and every activity below it with the same
            // affinity.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                FinishAndRemoveTask();
            }
            else
            {
                Finish();
                FinishAffinity();
            }
            // One second later the process is killed outright, which gives the finish and the
            // OnStop deinit a chance to run first.
            Observable.Timer(TimeSpan.FromSeconds(1)).DoComplete(() =>
            {
                try
                {
                    // :( finishing application seems to be awkward
                    var pid = Android.OS.Process.MyPid();
                    Android.OS.Process.KillProcess(pid);
                    Java.Lang.JavaSystem.Exit(0);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, category: LogCategory.LifeCycle);
                }
            }).FireAndForget();
        }

        /// <summary>
        /// Marks the app as backgrounded, then either hands work to the background service or,
        /// after a quit request, deinitialises it. The flag is cleared in both cases, so a later
        /// stop activates background execution again.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                Logger.Log("Droid Lifecycle - OnStop", LogLevel.Debug, category: LogCategory.LifeCycle);
                _activityHelperService.AppState = ApplicationState.Background;
                if (!_dontStartBackgroundService)
                {
                    _backgroundService.ActivateBackgroundExecution();
                }
                else
                {
                    _backgroundService.Deinit();
                }
                _dontStartBackgroundService = false;

                base.OnStop();
            }
            catch (Exception ex)
            {
                // Falls back to the Android log when no logger is registered, since the failure
                // may come from services that were never resolved.
                if (Mvx.IoCProvider.TryResolve<ILogger>(out ILogger logger))
                {
                    logger.LogException(ex);
                }
                else
                {
                    Log.Debug("meltenex", ex.ToLongString());
                }
            }


        }

        protected override void OnDestroy()
        {
            try
            {
                Logger.Log("Droid Lifecycle - OnDestroy", LogLevel.Debug, category: LogCategory.LifeCycle);
                // Releases the wake lock and the multicast lock acquired in OnCreate before the
                // base teardown runs.
                _activityHelperService.ReleaseWakeLock();
                _multicastLock.Release();

                base.OnDestroy();


                // Once onboarding is done, navigation resets to the root tab with a cleared back
                // stack. The back stack is cleared on the main thread after navigation completes.
                if (_settingsService.CurrentSettings.CurrentGeneralSettings.HasAcceptedEula && _settingsService.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding)
                {
                    var nav = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
                    nav.Navigate<RootTabViewModel>().ContinueWith(_ => nav.ChangePresentation(new CoreApp.ClearBackstackPresentationHint(null)),
                        System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                }

                // Stops the background service instance if one exists, so it does not keep running
                // after the activity is destroyed.
                BackgroundService.Instance?.StopSelf();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Debug("meltenex", ex.ToLongString());
            }
        }

        /// <summary>
        /// Runs when returning from stopped, before OnStart and OnResume. The state stays Inactive
        /// until OnResume sets Active, and the background execution started in OnStop is switched
        /// off.
        /// </summary>
        protected override void OnRestart()
        {
            Logger.Log("Droid Lifecycle - OnRestart", LogLevel.Debug, category: LogCategory.LifeCycle);
            base.OnRestart();
            _activityHelperService.AppState = ApplicationState.Inactive;
            _backgroundService.DeactivateBackgroundExecution();
        }

        protected override void OnResume()
        {
            Logger.Log("Droid Lifecycle - OnResume", LogLevel.Debug, category: LogCategory.LifeCycle);
            base.OnResume();
            if (Window != null)
            {
                // The keep-screen-on flag is re-applied on every resume. AllowLockWhileScreenOn
                // still lets the user lock the device while the screen stays on.
                Window.AddFlags(WindowManagerFlags.KeepScreenOn | WindowManagerFlags.AllowLockWhileScreenOn);
            }
            else
            {
                Logger.Log(
                    "Could not get reference to 'Window' in FormsActivitys OnCreate. KeepScreenOn might not be working.",
                    LogLevel.Debug, category: LogCategory.LifeCycle);
            }

            Logger.Log($"FormsActivitiy OnResume Called", LogLevel.Debug);

            // Unlike the other lifecycle methods, a failure while setting the state is logged and
            // then rethrown.
            try
            {
                _activityHelperService.AppState = ApplicationState.Active;
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception in FormsActivity OnResume", LogLevel.Debug, category: LogCategory.LifeCycle);
                Logger.LogException(ex, category: LogCategory.LifeCycle);
                throw ex;
            }
        }

        /// <summary>
        /// If the launching intent carries a notification action, its extras become the
        /// notification payload passed to the push service. The cast requires the resolved push
        /// service to be the concrete PushNotificationService.
        /// </summary>
        protected override void OnStart()
        {
            Logger.Log("Droid Lifecycle - OnStart", LogLevel.Debug, category: LogCategory.LifeCycle);
            // Missing extras yield an empty dictionary, so the notification is never built from
            // null.
            var notification = new Notification(Intent?.Extras?.ToMeltenexDictionary() ?? new Dictionary<string, string>());
            var notificationAction = Intent?.Action.ToNotificationAction();

            if (notificationAction.HasValue)
            {
                ((PushNotificationService)_pushNotificationService).OnNotificationActionTriggered(notification, notificationAction.Value);
                // Clears the action so that a later OnStart with the same intent, such as after
                // returning from the background, does not fire the action again.
                Intent.SetAction(null);
            }

            base.OnStart();
        }

        /// <summary>
        /// Handles notification taps when the activity already exists. The new intent is not stored
        /// with SetIntent, so the action is handled here directly and OnStart keeps seeing the
        /// original intent.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            var notificationAction = intent?.Action.ToNotificationAction();

            if (notificationAction.HasValue)
            {
                var notification = new Notification(intent?.Extras?.ToMeltenexDictionary() ?? new Dictionary<string, string>());
                ((PushNotificationService)_pushNotificationService).OnNotificationActionTriggered(notification, notificationAction.Value);
            }
        }


        protected override void OnPause()
        {
            Logger.Log("Droid Lifecycle - OnPause", LogLevel.Debug, category: LogCategory.LifeCycle);
            base.OnPause();
        }

        /// <summary>
        /// Forwards permission results to Xamarin.Essentials so its pending permission requests
        /// complete. The base implementation is not called.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Starts App Center crash reporting and wires its callbacks. The other three handlers only
        /// log the progress of sending a report.
        /// </summary>
        void InitCrashReporting()
        {
            AppCenter.Start("<APP_CENTER_APP_SECRET>",
                   typeof(Crashes));

            // Attaches the compressed logs as logs.zip only when the user setting allows it and
            // the stream is not empty. An empty array means the report is sent without
            // attachments.
            Crashes.GetErrorAttachments = (ErrorReport report) =>
            {

                if (!Mvx.IoCProvider.Resolve<ISettingsService>().CurrentSettings.CurrentGeneralSettings.AttachLogOnFeedbackOrCrash)
                {
                    return new ErrorAttachmentLog[0];
                }

                // Result blocks until the compressed logs are ready, because this callback must
                // return its attachments synchronously.
                using (var stream = Mvx.IoCProvider.Resolve<ILogger>().GetCompressedLogs().Result)
                {
                    if (stream.Length > 0)
                    {
                        return new[]
                        {
                            ErrorAttachmentLog.AttachmentWithBinary(stream.ToByteArray(), "logs.zip", "application/zip")
                        };
                    }
                    return new ErrorAttachmentLog[0];
                }


            };
            Crashes.SendingErrorReport += (sender, args) =>
            {
                var logger = Mvx.IoCProvider.Resolve<ILogger>();
                logger?.Log($"sending crash report id={args?.Report?.Id} crash-time={args?.Report?.AppErrorTime} (utc)", LogLevel.Debug, category: LogCategory.LifeCycle);
            };

            Crashes.SentErrorReport += (sender, args) =>
            {
                var logger = Mvx.IoCProvider.Resolve<ILogger>();
                logger?.Log("successfully sent crash report", LogLevel.Debug, category: LogCategory.LifeCycle);
            };

            Crashes.FailedToSendErrorReport += (sender, args) =>
            {
                var logger = Mvx.IoCProvider.Resolve<ILogger>();
                logger?.Log("failed to send crash report", LogLevel.Debug, category: LogCategory.LifeCycle);
            };
        }


        /// <summary>
        /// Hides the soft keyboard only when the focused view's type is exactly EditText or
        /// FormsEditText, so subclasses fail the comparison. If nothing has focus, the resulting
        /// exception is caught and logged.
        /// </summary>
        public void HideKeyboard()
        {
            try
            {
                View view = CurrentFocus;
                if (view.GetType() == typeof(Android.Widget.EditText) ||
                        view.GetType() == typeof(Xamarin.Forms.Platform.Android.FormsEditText))
                {

                    var InputMethodManager = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                    InputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Error occured hiding keyboard: {ex}", LogLevel.Error, category: LogCategory.LifeCycle);
            }
        }
    }

    /// <summary>
    /// Launcher activity shown with the splash theme. NoHistory removes it from the back stack once
    /// the user leaves it.
    /// </summary>
    [Activity(MainLauncher = true, Label = "galrero", Theme = "@style/Theme.Splash", NoHistory = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Locale)]
    public class SplashScreen : MvxFormsSplashScreenActivity<Setup, CoreApp, App>
    {
        /// <summary>
        /// Becomes true only after the MvvmCross app start has finished, and only this class can
        /// set it.
        /// </summary>
        public static bool DidStart { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            Xamarin.Forms.Forms.Init(this, bundle);
            base.OnCreate(bundle);
        }

        /// <summary>
        /// FormsActivity is launched before the base app start is awaited, so it starts while
        /// MvvmCross finishes starting the app. DidStart is set only after that await completes.
        /// </summary>
        protected override async System.Threading.Tasks.Task RunAppStartAsync(Bundle bundle)
        {
            StartActivity(typeof(FormsActivity));
            await base.RunAppStartAsync(bundle);
            DidStart = true;
        }
    }
}
