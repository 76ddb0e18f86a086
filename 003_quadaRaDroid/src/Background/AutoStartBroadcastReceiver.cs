/*
 * Starts the app's background work after the device boots. OnReceive filters for the three boot
 * actions and brings up Xamarin.Forms and the MvvmCross setup so that settings can be resolved. It
 * then stops unless the EULA was accepted and onboarding was viewed. On API 26 and later it starts
 * BackgroundService as a foreground service and polls the static BackgroundService.Instance until
 * the service exists; it then builds a localized notification, puts the service in the foreground,
 * activates it and starts MyFirebaseMessagingService. Older versions just start both services
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Core;
using Newtonsoft.Json;
using quadaRa.Core.Services.Settings;
using quadaRa.Droid.NotificationHandling;
using Java.Util;
using Xamarin.Forms;

namespace quadaRa.Droid.Background
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[]
    {
        Intent.ActionBootCompleted,
        "android.intent.action.QUICKBOOT_POWERON",
        "com.htc.intent.action.QUICKBOOT_POWERON"
    })]
    public class AutoStartBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Repeats the manifest filter's three actions; calling Equals on the constant means a
            // null Action fails the match instead of throwing.
            if (!Intent.ActionBootCompleted.Equals(intent.Action) &&
                intent.Action != "android.intent.action.QUICKBOOT_POWERON" &&
                intent.Action != "com.htc.intent.action.QUICKBOOT_POWERON")
                return;

            Forms.Init(context, intent.Extras);
            // this is a hack to ensure we have a full mvvmcross setup started when firebase/firestack receiver is called
            // normally you would do this by using an mvvmcross service, but these don't work when the apps aren't already running apparently :/
            var setup = MvxAndroidSetupSingleton.EnsureSingletonAvailable(context);
            // This has to complete before Mvx.IoCProvider.Resolve below, because the settings
            // service is taken from the container that the setup fills.
            setup.EnsureInitialized();

            var Settings = Mvx.IoCProvider.Resolve<ISettingsService>();

            // If either flag is missing nothing is started, not even the messaging service.
            if (!Settings.CurrentSettings.CurrentGeneralSettings.HasAcceptedEula ||
                !Settings.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding)
            {
                Log.Info("contoso", "Onboarding not completed! BackgroundSerivce won't start!");
                return;
            }

            // From API 26 a background app must use StartForegroundService, and the service then
            // has to call StartForeground shortly afterwards, which the completion callback below
            // does.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var intentt = new Intent(context, typeof(BackgroundService));
                intentt.PutExtra("auto_start", true);
                context.StartForegroundService(intentt);

                // Ticks every second. TakeWhile completes the sequence on the first tick where
                // Instance is set, and Where(_ => false) drops every tick, so only completion or
                // an error reach the subscriber. Timeout raises the error if completion takes
                // longer than five seconds. For example, if the service is constructed at 1.5 s,
                // the 2 s tick sees it and completion fires then.
                Observable.Interval(TimeSpan.FromSeconds(1)).TakeWhile(_ => BackgroundService.Instance == null).Where(_ => false)
                    .Timeout(TimeSpan.FromSeconds(5))
                    .Subscribe(_ =>
                        {

                        }
                        ,
                        err => { Log.Error("contoso", $"Could not start BackgroundService in time :/\n{err.GetType().Name}: {err.Message}\n{err.StackTrace}"); },
                        () =>
                        {
                            Log.Info("contoso", "Autostart successfull");

                            // Identity translator, kept when the language file can't be read, so
                            // the notification then shows the raw keys.
                            Func<string, string> T = (key) => key;

                            try
                            {
                                // Reads e.g. Lang/lang.de.json for a German device locale; a
                                // missing file throws and is swallowed, and a missing key
                                // falls back to key-as-text.
                                using (StreamReader sr = new StreamReader(context.Assets.Open($"Lang/lang.{Locale.Default.Language}.json")))
                                {
                                    var jsonObject = sr.ReadToEnd();
                                    var jsonResult = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonObject);
                                    // Falls back to the key itself if it is missing from the file.
                                    T = key => jsonResult.TryGetValue(key, out var value) ? value : key;
                                }
                            }
                            catch { }

                            // firstStart is true here, so tapping the notification opens
                            // SplashScreen rather than FormsActivity.
                            var notification = BackgroundService.Instance.BuildNotification(T("GenericNotificationTitle"), T("BackgroundExecutionNotificationBody"), true);
                            BackgroundService.Instance.StartForeground(BackgroundService.NOTIFICATION_ID_DEFAULT, notification);
                            BackgroundService.Instance.ActivateExecution();
                            context.StartService(new Intent(context, typeof(MyFirebaseMessagingService)));
                        });
            }
            else
            {
                // Below API 26 the services are started directly, and no foreground notification
                // is set up.
                context.StartService(new Intent(context, typeof(BackgroundService)));
                context.StartService(new Intent(context, typeof(MyFirebaseMessagingService)));
            }
        }
    }
}
