/*
 * Converts between Android notification payloads and the core Notification type, which is built
 * from a flat string dictionary. Firebase messages carry that dictionary as JSON under a single
 * data key, while status-bar notifications and bundles carry it as individual string extras.
 * TryGetContext finds an application context even when no activity is running, first by reflection
 * on the platform's ActivityThread and then through static service instances, and WakeDisplay uses
 * it to switch the screen on for a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Service.Notification;
using Android.Util;
using Firebase.Messaging;
using Java.Interop;
using Java.Lang.Reflect;
using Newtonsoft.Json;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Droid.Background;
using quadaRa.Droid.NotificationHandling;


namespace quadaRa.Droid.Services.PushNotification
{

    public static class AndroidNotificationExtensions
    {
        public static Core.Services.PushNotification.Notification ToNotification(
            this StatusBarNotification barNotification)
        {
            var meltenexDict = barNotification.Notification.Extras.ToMeltenexDictionary();
            return new Core.Services.PushNotification.Notification(meltenexDict);
        }

        /// <summary>
        /// Throws FormatException listing every key and value of the message when the expected
        /// payload key is absent.
        /// </summary>
        public static Core.Services.PushNotification.Notification ToNotification(this RemoteMessage message)
        {
            if (!message.Data.ContainsKey("meltenex"))
                throw new FormatException($"RemoteMessage does not contain 'meltenex' payload:\n" +
                                          $"{message.Data.Aggregate("", (s, kv) => s + kv.Key + ":" + kv.Value + "\n")}");
            var dictString = message.Data["meltenex"];
            // The payload must be a flat JSON object whose values are strings.
            var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(dictString);
            return new Core.Services.PushNotification.Notification(dict);
        }

        public static Bundle ToBundle(this Dictionary<string, string> meltenexDictionary)
        {
            var bundle = new Bundle();
            foreach (var (key, value) in meltenexDictionary)
            {
                bundle.PutString(key, value);
            }

            return bundle;
        }

        /// <summary>
        /// Non-string and null values are skipped, so for a dictionary without null values,
        /// ToBundle followed by this gives back the same entries.
        /// </summary>
        public static Dictionary<string, string> ToMeltenexDictionary(this Bundle bundle)
        {
            var meltenexDictionary = new Dictionary<string, string>();
            foreach (var key in bundle.KeySet())
            {
                var value = bundle.GetString(key);
                if (value != null)
                    meltenexDictionary[key] = value;
            }

            return meltenexDictionary;
        }
 
      
        
        /// <summary>
        /// Ignores the object it extends and defers to the parameterless overload.
        /// </summary>
        public static Context TryGetContext(this Java.Lang.Object jObject)
        {
            return TryGetContext();
        }

        public static Context TryGetContext()
        {
            Context context = null;
            try
            {
                // Reflection on ActivityThread.currentApplication returns the running Application
                // from any thread; on failure the error is logged and the fallbacks below are
                // tried.
                var clazz = Java.Lang.Class.ForName("android.app.ActivityThread");
                var method = clazz.GetMethod("currentApplication");
                var app = (Application) method.Invoke(null); 
                context = app;
            }
            catch (Java.Lang.Exception e)
            {
                Log.Error("meltenex", e.Message + "\n" + e.StackTrace);
            }

            // Can still be null when neither service instance exists.
            context = context ?? (Context) MyFirebaseMessagingService.Instance ?? BackgroundService.Instance;

            return context;
        }

        /// <summary>
        /// Length is the wake-lock timeout in milliseconds. When the screen is already on nothing
        /// happens; otherwise a timed full wake lock with AcquireCausesWakeup switches it on and
        /// releases itself after that time.
        /// </summary>
        public static void WakeDisplay(int length)
        {
            var powerManager = (PowerManager)TryGetContext().GetSystemService(Context.PowerService);
            bool isScreenOn = powerManager.IsInteractive;

            if (!isScreenOn)
            {
                var wakeLock = powerManager.NewWakeLock(
                    WakeLockFlags.Full |
                    WakeLockFlags.AcquireCausesWakeup, "call_wake_lock_screen");
                wakeLock.Acquire(length);
            }
        }
    }
      
}
