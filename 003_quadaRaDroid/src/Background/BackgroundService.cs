/*
 * Android service that runs in the foreground and builds the app's notifications. The constructor
 * publishes itself through the static Instance, so the boot receiver can reach it without binding;
 * clients that bind get a BackgroundServiceBinder instead. Callers build a notification with
 * BuildNotification, pass it to StartForeground with NOTIFICATION_ID_DEFAULT, and then call
 * ActivateExecution, which only sets the Activated flag. DeactivateExecution clears the flag and
 * cancels notifications but leaves the service running. Built notifications are tracked by ID in a
 * dictionary, which the create, bind, rebind, unbind and destroy callbacks clear and which
 * CancelNotification consults below API 23.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Droid.Activities;
using quadaRa.Droid.Services.PushNotification;
using AndroidX.Core.App;



namespace quadaRa.Droid.Background
{
    [Service]
    public class BackgroundService : Service
    {
        private BackgroundServiceBinder _binder;
        private ILogger _logger;
        public const int NOTIFICATION_ID_DEFAULT = 1;
        public const int NOTIFICATION_ID_CALL = 2;
        public const int NOTIFICATION_ID_NETWORK_ERROR = 3;
        /// <summary>
        /// Holds the last notification built for each ID; AddPair overwrites the entry when an ID
        /// repeats.
        /// </summary>
        private readonly Dictionary<int, Notification> _currentNotifications = new Dictionary<int, Notification>();

        public bool Activated { get; private set; }
        /// <summary>
        /// Set in the constructor, so it stays null until the system creates the service and then
        /// refers to the most recently created instance; the boot receiver polls it.
        /// </summary>
        public static BackgroundService Instance { get; private set; }

        public BackgroundService()
        {
            Instance = this;
            NotificationChannelCreator.EnsureNotificationChannelsAreCreated();
        }

        /// <summary>
        /// Resolved lazily so that logging still works if no ILogger is registered, in which case
        /// it falls back to LogCat; whichever logger is found first is cached.
        /// </summary>
        private ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    if (!Mvx.IoCProvider.TryResolve(out _logger))
                        _logger = new LogCat();
                }

                return _logger;
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            _currentNotifications.Clear();
            Logger.Log("Background Service -> created", LogLevel.Info, category: LogCategory.LifeCycle);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _binder = null;
            // The cancel runs on a worker task, so the notification may disappear only after this
            // method has returned.
            CancelNotification(NOTIFICATION_ID_DEFAULT);
            _currentNotifications.Clear();
            Logger.Log("Background Service -> destroyed", LogLevel.Debug, category: LogCategory.LifeCycle);
        }

        /// <summary>
        /// Every bind creates a fresh binder that wraps this service.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            _binder = new BackgroundServiceBinder(this);
            _currentNotifications.Clear();
            Logger.Log("Background Service successfully bound", LogLevel.Debug, category: LogCategory.LifeCycle);

            return _binder;
        }

        public override void OnRebind(Intent intent)
        {
            base.OnRebind(intent);
            _currentNotifications.Clear();
            Logger.Log("Background Service rebound", LogLevel.Debug, category: LogCategory.LifeCycle);
        }

        public override bool OnUnbind(Intent intent)
        {
            base.OnUnbind(intent);
            _currentNotifications.Clear();
            // Returning true makes Android call OnRebind instead of OnBind when clients bind again
            // after all of them have unbound.
            return true;
        }

        // See: https://developer.android.com/reference/android/app/Service#START_STICKY
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Logger.Log("Contoso background service successfully started", LogLevel.Debug, category: LogCategory.LifeCycle);

            // Sticky lets the system recreate the service after killing it; the redelivered intent
            // may then be null, which is harmless because the intent isn't read here.
            return StartCommandResult.Sticky;
        }

        public override bool StopService(Intent name)
        {
            return base.StopService(name);
        }

        /// <summary>
        /// Only sets the flag; the foreground notification must already have been started, as the
        /// shown callers do before calling this.
        /// </summary>
        public void ActivateExecution()
        {
            Activated = true;

            NotificationChannelCreator.EnsureNotificationChannelsAreCreated();

            Logger.Log("Background Service execution activated", LogLevel.Debug, category: LogCategory.LifeCycle);
        }

        public void DeactivateExecution()
        {
            Activated = false;

            // CancelAll removes every notification the app has posted, including call and
            // network-error ones, not just the default one.
            var manager = (NotificationManager) GetSystemService(NotificationService);
            manager.CancelAll();
            CancelNotification(NOTIFICATION_ID_DEFAULT);

            Logger.Log("Background Service execution deactivated", LogLevel.Debug, category: LogCategory.LifeCycle);

            // don't stop self.
        }

        public Notification BuildNotification(string title, string body, bool firstStart, NotificationPriority priority = NotificationPriority.Default,
            int ID = NOTIFICATION_ID_DEFAULT)
        {
            // firstStart picks what a tap opens: SplashScreen for a boot start, FormsActivity
            // otherwise.
            var notificationIntent = new Intent(this, firstStart ? typeof(SplashScreen) : typeof(FormsActivity));

            if (firstStart)
                notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.FromBackground);
            else
                notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.FromBackground);

            // With request code 0 and UpdateCurrent, builds that target the same activity reuse a
            // single PendingIntent.
            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent,
                PendingIntentFlags.UpdateCurrent);

            NotificationChannelCreator.EnsureNotificationChannelsAreCreated();

            NotificationCompat.Builder notificationBuilder;
            // From API 29 the channel ID is passed to the constructor. Below that the channel-less
            // constructor is used, and the SDK >= 26 condition together with the SetChannelId
            // lambda is handed to ReactiveUtils.OperatorIf.
            if ((int)Build.VERSION.SdkInt >= 29)
                notificationBuilder = new NotificationCompat.Builder(this, "MELTENEX background");
            else
                notificationBuilder = new NotificationCompat.Builder(this);

            ReactiveUtils.OperatorIf(notificationBuilder
                    .SetAutoCancel(true)
                    .SetSmallIcon(Resource.Drawable.push_icon)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
                    .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.push_large_icon))
                    .SetContentIntent(pendingIntent)
                    .SetPriority((int)priority),
                    (int)Build.VERSION.SdkInt >= 26,
                    x => x.SetChannelId("MELTENEX background"),
                    null)
                .SetContentTitle(title)
                .SetVisibility(1)
                .SetContentText(body);

            Notification notification = notificationBuilder.Build();

            // Recorded so that CancelNotification can find it on API levels below 23.
            AddPair(ID, notification);

            return notification;
        }

        void AddPair(int ID, Notification notification)
        {
            if (_currentNotifications.ContainsKey(ID))
                _currentNotifications[ID] = notification;
            else
                _currentNotifications.Add(ID, notification);
        }

        /// <summary>
        /// On API 23 and later, the system's list of active notifications decides whether to
        /// cancel. Older versions have no GetActiveNotifications, so they rely on the tracked
        /// dictionary, and a notification that wasn't built through BuildNotification is not
        /// cancelled there.
        /// </summary>
        void CancelNotification(int ID)
        {
            Task.Run(() =>
            {
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);

                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    if (notificationManager.GetActiveNotifications().Any(x => x.Id == ID))
                        notificationManager.Cancel(ID);
                }
                else
                {
                    if (_currentNotifications.ContainsKey(ID))
                    {
                        notificationManager.Cancel(ID);
                        _currentNotifications.Remove(ID);
                    }
                }
            });
        }

        /// <summary>
        /// Acquire a wake-lock for a specified amount of time
        /// </summary>
        /// <param name="length">in milliseconds</param>
        private void wakeDisplay(int length)
        {
            var powerManager = (PowerManager)GetSystemService(PowerService);

            var isInteractive = powerManager.IsInteractive;

            // The screen is woken only when the device isn't interactive. The timed Acquire
            // releases the lock by itself after length milliseconds, so no Release call follows.
            if (!isInteractive)
            {
                var wakeLock = powerManager.NewWakeLock(WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.Full, @"call_wake_lock_screen");
                wakeLock.Acquire(length);
            }
        }
    }
}
