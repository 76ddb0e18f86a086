// Stand-in for Android.App of Mono.Android: Activity, Application, Service, the component attributes,
// Notification, NotificationChannel, NotificationManager (records what is posted), PendingIntent, and
// the device's activity manager that creates and drives the app's activities and services on the main
// looper as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Service.Notification;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Imitates the component side of Android for the app: attributes that mark activities,
    /// services and intent filters; an application context created on first use; activity and
    /// service bases whose life-cycle calls come from an internal activity manager, which queues
    /// each start, finish, bind, unbind and broadcast on the main looper's handler; and a
    /// notification manager and pending-intent table kept under locks for calls from other threads.
    /// Sending a pending intent, as a tapped notification does, goes back through that manager to
    /// start an activity or deliver a broadcast.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool HardwareAccelerated { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
    }

    /// <summary>
    /// The application object; Application.Context is the app-wide context.
    /// </summary>
    public class Application : ContextWrapper
    {
        static Application _instance;

        public static Context Context => _instance ??= new Application();

        public Application() : base(null) { AndroidHost.Documents(); }
    }

    /// <summary>
    /// Application.currentApplication, found by Java.Lang.Class.ForName("android.app.ActivityThread").
    /// </summary>
    static class ActivityThread
    {
        public static Java.Lang.Object CurrentApplication() => Application.Context;
    }

    /// <summary>
    /// A screen of the app. The activity manager calls its life-cycle methods on the main thread.
    /// </summary>
    public class Activity : ContextWrapper
    {
        internal enum State { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        internal State LifecycleState { get; set; }

        public Activity() { }

        public Window Window { get; private set; }

        public Intent Intent { get; set; }

        public View CurrentFocus => Window?.CurrentFocus;

        public bool IsFinishing { get; internal set; }

        internal void Attach(Intent intent)
        {
            AttachBaseContext(Application.Context);
            Intent = intent;
            Window = new Window(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>
        /// Back leaves the activity.
        /// </summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void Finish()
        {
            IsFinishing = true;
            ActivityManagerService.Finish(this);
        }

        /// <summary>
        /// Finishes every activity in the stack, whereas Android's FinishAffinity finishes only
        /// this activity and those below it in its task that share its affinity.
        /// </summary>
        public void FinishAffinity() => ActivityManagerService.FinishAll();

        public void FinishAndRemoveTask() => ActivityManagerService.FinishAll();

        /// <summary>
        /// Runs the action now on the main thread, else posts it there.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else new Handler(Looper.MainLooper).Post(action);
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    /// <summary>
    /// A background component. The activity manager creates, starts, binds and destroys it on the
    /// main thread.
    /// </summary>
    public abstract class Service : ContextWrapper
    {
        protected Service() { }

        /// <summary>
        /// The id of the foreground notification, or null when not in the foreground.
        /// </summary>
        internal int? ForegroundNotificationId { get; private set; }

        public virtual void OnCreate() { }

        public virtual void OnDestroy() { }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnRebind(Intent intent) { }

        public virtual bool OnUnbind(Intent intent) => false;

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification)
        {
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
            ForegroundNotificationId = id;
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundNotificationId is int id)
                ((NotificationManager)GetSystemService(NotificationService)).Cancel(id);
            ForegroundNotificationId = null;
        }

        public void StopSelf() => ActivityManagerService.StopService(GetType());
    }

    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 0x2,
        AutoCancel = 0x10
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationPriority
    {
        Min = -2,
        Low = -1,
        Default = 0,
        High = 1,
        Max = 2
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }
    }

    /// <summary>
    /// A built notification (see AndroidX NotificationCompat.Builder). Title and text are in Extras
    /// under ExtraTitle and ExtraText.
    /// </summary>
    public sealed class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public const string ExtraBigText = "android.bigText";

        internal Notification() { }

        public Bundle Extras { get; internal set; } = new Bundle();

        public string ChannelId { get; internal set; }

        public string Category { get; internal set; }

        public int Priority { get; internal set; }

        public int Visibility { get; internal set; }

        public NotificationFlags Flags { get; internal set; }

        public long[] Vibrate { get; internal set; }

        public int Icon { get; internal set; }

        public Android.Graphics.Bitmap LargeIcon { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }

        public PendingIntent DeleteIntent { get; internal set; }
    }

    /// <summary>
    /// The notification service: the channels the app created and the notifications it posted.
    /// On Android 8+ a notification without a created channel is dropped, as on a device.
    /// </summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        readonly SortedDictionary<int, StatusBarNotification> _active = new SortedDictionary<int, StatusBarNotification>();

        internal NotificationManager() { }

        /// <summary>Stand-in: raised when a notification is shown.</summary>
        public event EventHandler<StatusBarNotification> NotificationPosted;

        /// <summary>Stand-in: raised when a notification is removed.</summary>
        public event EventHandler<StatusBarNotification> NotificationRemoved;

        public void CreateNotificationChannels(IList<NotificationChannel> channels)
        {
            lock (_active)
                foreach (var channel in channels) _channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            StatusBarNotification posted;
            lock (_active)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && (notification.ChannelId == null || !_channels.ContainsKey(notification.ChannelId)))
                {
                    Android.Util.Log.Error("NotificationService", $"No Channel found for channelId={notification.ChannelId}, id={id}");
                    return;
                }
                _active[id] = posted = new StatusBarNotification(id, notification);
            }
            NotificationPosted?.Invoke(this, posted);
        }

        public void Cancel(int id)
        {
            StatusBarNotification removed;
            lock (_active)
            {
                if (!_active.Remove(id, out removed)) return;
            }
            NotificationRemoved?.Invoke(this, removed);
        }

        public void CancelAll()
        {
            foreach (var notification in GetActiveNotifications()) Cancel(notification.Id);
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (_active) return _active.Values.ToArray();
        }

        /// <summary>
        /// Stand-in for a tap on a shown notification: sends its content intent and removes it when
        /// it cancels itself.
        /// </summary>
        public void Tap(int id)
        {
            var shown = GetActiveNotifications().FirstOrDefault(n => n.Id == id);
            if (shown == null) return;
            if (shown.Notification.Flags.HasFlag(NotificationFlags.AutoCancel)) Cancel(id);
            shown.Notification.ContentIntent?.Send();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    /// <summary>
    /// An intent the device sends later on the app's behalf. Equal requests (kind, request code,
    /// component and action) share one pending intent, as Android keeps them.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly Dictionary<(bool, int, Type, string), PendingIntent> Pending = new Dictionary<(bool, int, Type, string), PendingIntent>();

        readonly bool _broadcast;
        readonly (bool, int, Type, string) _key;
        readonly bool _oneShot;
        bool _canceled;

        PendingIntent(bool broadcast, (bool, int, Type, string) key, Intent intent, bool oneShot)
        {
            _broadcast = broadcast;
            _key = key;
            Intent = intent;
            _oneShot = oneShot;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Pending intents match here on kind, request code, component and action alone;
            // Android matches with Intent.filterEquals, which also compares data, type and
            // categories, so intents that differ only in those share one entry here but not on
            // Android.
            var key = (broadcast, requestCode, intent.Component?.Type, intent.Action);
            lock (Pending)
            {
                if (Pending.TryGetValue(key, out var existing))
                {
                    if (flags.HasFlag(PendingIntentFlags.CancelCurrent)) existing.Cancel();
                    else
                    {
                        if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.Intent.ReplaceExtras(intent.Extras);
                        return existing;
                    }
                }
                if (flags.HasFlag(PendingIntentFlags.NoCreate)) return null;
                return Pending[key] = new PendingIntent(broadcast, key, new Intent(intent), flags.HasFlag(PendingIntentFlags.OneShot));
            }
        }

        public void Cancel()
        {
            lock (Pending)
            {
                _canceled = true;
                if (Pending.TryGetValue(_key, out var current) && current == this) Pending.Remove(_key);
            }
        }

        public void Send()
        {
            lock (Pending)
            {
                if (_canceled) throw new CanceledException();
            }
            if (_oneShot) Cancel();
            var intent = new Intent(Intent);
            if (_broadcast) ActivityManagerService.SendBroadcast(intent);
            else ActivityManagerService.StartActivity(intent.AddFlags(ActivityFlags.NewTask));
        }

        public class CanceledException : Java.Lang.Exception
        {
        }
    }

    /// <summary>
    /// The device's activity manager: the app's activity stack and running services, each call
    /// carried out on the main looper.
    /// </summary>
    static class ActivityManagerService
    {
        static readonly List<Activity> Activities = new List<Activity>();
        static readonly Dictionary<Type, ServiceRecord> Services = new Dictionary<Type, ServiceRecord>();
        static int _startId;

        sealed class ServiceRecord
        {
            public Service Service;
            public bool Started;
            public IBinder Binder;
            public bool Unbound;
            public bool Rebind;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        static void Post(Action action) => new Handler(Looper.MainLooper).Post(action);

        internal static Activity Top
        {
            get { lock (Activities) return Activities.LastOrDefault(); }
        }

        static void RemoveActivity(Activity activity)
        {
            lock (Activities) Activities.Remove(activity);
        }

        static void Pause(Activity activity)
        {
            if (activity?.LifecycleState != Activity.State.Resumed) return;
            activity.PerformPause();
            activity.LifecycleState = Activity.State.Paused;
        }

        static void Stop(Activity activity)
        {
            Pause(activity);
            if (activity?.LifecycleState != Activity.State.Paused) return;
            activity.PerformStop();
            activity.LifecycleState = Activity.State.Stopped;
        }

        static void Resume(Activity activity)
        {
            if (activity == null || activity.LifecycleState == Activity.State.Resumed) return;
            if (activity.LifecycleState == Activity.State.Stopped)
            {
                activity.PerformRestart();
                activity.LifecycleState = Activity.State.Created;
            }
            if (activity.LifecycleState == Activity.State.Created)
            {
                activity.PerformStart();
                activity.LifecycleState = Activity.State.Started;
            }
            activity.PerformResume();
            activity.LifecycleState = Activity.State.Resumed;
        }

        static void Destroy(Activity activity)
        {
            Stop(activity);
            RemoveActivity(activity);
            if (activity.LifecycleState == Activity.State.Destroyed) return;
            activity.IsFinishing = true;
            activity.PerformDestroy();
            activity.LifecycleState = Activity.State.Destroyed;
            activity.Window?.Remove();
        }

        internal static void StartActivity(Intent intent) => Post(() =>
        {
            var type = intent.Component?.Type ?? throw new Android.Content.ActivityNotFoundException(intent.ToString());
            var existing = Activities.LastOrDefault(a => a.GetType() == type);
            if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || (intent.Flags.HasFlag(ActivityFlags.SingleTop) && existing == Top)))
            {
                foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse().ToList())
                    Destroy(above);
                if (intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    Pause(existing);
                    existing.PerformNewIntent(intent);
                    Resume(existing);
                    return;
                }
                Destroy(existing);
            }
            var previous = Top;
            Pause(previous);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Attach(intent);
            lock (Activities) Activities.Add(activity);
            activity.PerformCreate(null);
            activity.LifecycleState = Activity.State.Created;
            if (activity.IsFinishing) { Destroy(activity); Resume(previous); return; }
            Resume(activity);
            if (previous == null) return;
            Stop(previous);
            if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(previous);
        });

        internal static void Finish(Activity activity) => Post(() =>
        {
            activity.IsFinishing = true;
            if (!Activities.Contains(activity) || activity.LifecycleState == Activity.State.Initialized) return;
            var wasTop = activity == Top;
            Pause(activity);
            RemoveActivity(activity);
            if (wasTop) Resume(Top);
            Destroy(activity);
        });

        internal static void FinishAll() => Post(() =>
        {
            foreach (var activity in Activities.AsEnumerable().Reverse().ToList()) Destroy(activity);
        });

        /// <summary>Home: the top activity goes to the background.</summary>
        internal static void Home() => Post(() => Stop(Top));

        /// <summary>Back to the app from the launcher.</summary>
        internal static void Return() => Post(() => Resume(Top));

        static ServiceRecord Record(Type type, bool create)
        {
            ServiceRecord record;
            lock (Services)
            {
                if (Services.TryGetValue(type, out record) || !create) return record;
            }
            var service = (Service)Activator.CreateInstance(type);
            service.AttachBaseContext(Application.Context);
            lock (Services) Services[type] = record = new ServiceRecord { Service = service };
            service.OnCreate();
            return record;
        }

        /// <summary>
        /// Creates the service if needed and starts it; then hands it to the given action.
        /// </summary>
        internal static ComponentName StartService(Intent intent, Action<Service> then = null)
        {
            var type = intent.Component?.Type;
            if (type == null) return null;
            Post(() =>
            {
                var record = Record(type, true);
                record.Started = true;
                // The flags passed are always none and the returned StartCommandResult is not
                // used, whereas Android uses that result to decide whether to restart the service
                // or redeliver its intent after its process is killed.
                record.Service.OnStartCommand(intent, 0, ++_startId);
                then?.Invoke(record.Service);
            });
            return intent.Component;
        }

        internal static bool StopService(Type type)
        {
            if (type == null) return false;
            bool running;
            lock (Services) running = Services.ContainsKey(type);
            Post(() =>
            {
                var record = Record(type, false);
                if (record == null) return;
                record.Started = false;
                DestroyIfUnused(type, record);
            });
            return running;
        }

        static void DestroyIfUnused(Type type, ServiceRecord record)
        {
            if (record.Started || record.Connections.Count > 0) return;
            lock (Services) Services.Remove(type);
            record.Service.OnDestroy();
        }

        internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
        {
            var type = intent.Component?.Type;
            if (type == null) return false;
            Post(() =>
            {
                var record = Record(type, flags.HasFlag(Bind.AutoCreate));
                if (record == null) return;
                if (record.Binder == null) record.Binder = record.Service.OnBind(intent);
                else if (record.Unbound && record.Rebind) record.Service.OnRebind(intent);
                record.Unbound = false;
                record.Connections.Add(connection);
                // The connection is told of the service even when OnBind returned null; Android
                // does not call OnServiceConnected for a null binder.
                connection.OnServiceConnected(intent.Component, record.Binder);
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection connection) => Post(() =>
        {
            foreach (var pair in Services.Where(s => s.Value.Connections.Contains(connection)).ToList())
            {
                var record = pair.Value;
                record.Connections.Remove(connection);
                if (record.Connections.Count > 0) continue;
                record.Unbound = true;
                record.Rebind = record.Service.OnUnbind(new Intent(record.Service, pair.Key));
                DestroyIfUnused(pair.Key, record);
            }
        });

        internal static void SendBroadcast(Intent intent) => Post(() =>
        {
            // Only an intent naming a receiver class is delivered, each time to a new receiver
            // instance; an implicit broadcast with no component reaches no receiver here, while
            // Android delivers it to receivers registered for its action.
            if (intent.Component?.Type is Type type)
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
        });
    }
}

namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}
