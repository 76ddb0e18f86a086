/*
 * Builds the PendingIntents fired by notification taps and action buttons, and receives the
 * broadcast ones. Both factories store the NotificationAction as the intent action and the
 * notification payload as extras, and OnReceive turns them back into a Notification for
 * PushNotificationService.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Droid.Activities;
using quadaRa.Droid.Services.PushNotification;
using Notification = quadaRa.Core.Services.PushNotification.Notification;

namespace quadaRa.Droid.NotificationHandling
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationIntentReceiver : BroadcastReceiver
    {
        /// <summary>
        /// The registered IPushNotificationService is cast to the concrete class, so a different
        /// registration throws here.
        /// </summary>
        private PushNotificationService _pushNotificationService => (PushNotificationService)MvvmCross.Mvx.IoCProvider.Resolve<IPushNotificationService>();

        /// <summary>
        /// Seeding from the clock makes request codes differ across process starts; unchecked lets
        /// the 64-bit tick count truncate to int.
        /// </summary>
        private static int _requestCode = unchecked((int)DateTime.UtcNow.Ticks);

        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action.ToNotificationAction();

            // Intents whose action maps to no NotificationAction are ignored.
            if (!action.HasValue) { return; }

            _pushNotificationService.OnNotificationActionTriggered(new Notification(intent.Extras.ToMeltenexDictionary()), action.Value);
        }

        public static PendingIntent CreateOpenAppIntent(Context context, Notification notification, NotificationAction action)
        {
            // Targets FormsActivity once SplashScreen has started, otherwise SplashScreen itself.
            Intent intent = new Intent(context, SplashScreen.DidStart ? typeof(FormsActivity) : typeof(SplashScreen));
            // ClearTop with SingleTop hands the intent to a running instance of the target instead
            // of stacking a new copy.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            intent.SetAction(action.AsString());
            intent.PutExtras(notification.MeltenexPayload.ToBundle());

            // A distinct request code per intent keeps earlier notifications' intents valid.
            // OneShot allows a single use.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, Interlocked.Increment(ref _requestCode), intent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent);

            return pendingIntent;
        }

        public static PendingIntent CreateBroadcastActionIntent(Context context, Notification notification, NotificationAction action)
        {
            Intent intent = new Intent(context, typeof(NotificationIntentReceiver));
            intent.SetAction(action.AsString());
            intent.PutExtras(notification.MeltenexPayload.ToBundle());

            PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, Interlocked.Increment(ref _requestCode), intent, PendingIntentFlags.OneShot | PendingIntentFlags.CancelCurrent);

            return pendingIntent;
        }
    }
}
