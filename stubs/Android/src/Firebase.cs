// Stand-in for the Firebase and Google Play services bindings that 003_quadaRaDroid calls:
// Firebase.FirebaseApp, Firebase.Messaging (FirebaseMessaging with the device's token,
// FirebaseMessagingService, RemoteMessage), Android.Gms.Tasks.Task and its awaiter in
// Android.Gms.Extensions. A plain stand-in of the push cloud's phone end: once Firebase is
// initialized the phone takes pushes as HTTP POSTs of {"to": token, "data": {...}} to
// http://127.0.0.1:<AndroidHost.PushPort>/push and hands each to the app's messaging service. The
// token is made on this device, kept in the data folder, and ends in ":<port>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        FirebaseApp() { }

        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            lock (typeof(FirebaseApp))
            {
                if (Instance != null) return Instance;
                Messaging.FirebaseMessaging.StartReceiving();
                return Instance = new FirebaseApp();
            }
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class RemoteMessage : Java.Lang.Object
    {
        RemoteMessage(IDictionary<string, string> data) { Data = data; }

        public IDictionary<string, string> Data { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, string> _data = new Dictionary<string, string>();

            public Builder(string to) { }

            public Builder AddData(string key, string value)
            {
                _data[key] = value;
                return this;
            }

            public RemoteMessage Build() => new RemoteMessage(new Dictionary<string, string>(_data));
        }
    }

    /// <summary>
    /// The app's receiver of push messages and new tokens.
    /// </summary>
    public class FirebaseMessagingService : Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }

        public override IBinder OnBind(Intent intent) => null;
    }

    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        FirebaseMessaging() { }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>
        /// This device's registration token, made on first use and kept in the data folder.
        /// </summary>
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run(() =>
        {
            lock (Instance)
            {
                var path = Path.Combine(Android.AndroidHost.Folder(""), "fcm_token");
                if (!File.Exists(path))
                    File.WriteAllText(path, Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).Replace('+', '-').Replace('/', '_'));
                return (Java.Lang.Object)new Java.Lang.String(File.ReadAllText(path).Trim() + ":" + Android.AndroidHost.PushPort);
            }
        }));

        /// <summary>
        /// Takes the pushes posted to http://127.0.0.1:PushPort/push.
        /// </summary>
        internal static void StartReceiving()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Android.AndroidHost.PushPort}/push/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                Android.Util.Log.Error("FirebaseMessaging", $"cannot take pushes on port {Android.AndroidHost.PushPort}: {e.Message}");
                return;
            }
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    try
                    {
                        using var reader = new StreamReader(context.Request.InputStream);
                        using var body = JsonDocument.Parse(reader.ReadToEnd());
                        var builder = new RemoteMessage.Builder(body.RootElement.TryGetProperty("to", out var to) ? to.GetString() : null);
                        foreach (var pair in body.RootElement.GetProperty("data").EnumerateObject())
                            builder.AddData(pair.Name, pair.Value.GetString());
                        Deliver(builder.Build());
                        context.Response.StatusCode = 200;
                    }
                    catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
                    {
                        context.Response.StatusCode = 400;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true, Name = "push" }.Start();
        }

        /// <summary>
        /// Stand-in for the push cloud: starts the app's messaging service (the FirebaseMessagingService
        /// with the MESSAGING_EVENT intent filter) and hands it the message on the main thread.
        /// </summary>
        public static void Deliver(RemoteMessage message)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract &&
                                     t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(FirebaseMessagingService.MessagingEvent)));
            if (type == null) return;
            var intent = new Intent(Application.Context, type).SetAction(FirebaseMessagingService.MessagingEvent);
            ActivityManagerService.StartService(intent, service => ((FirebaseMessagingService)service).OnMessageReceived(message));
        }
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>
    /// A Google Play services task: a result of later.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> task) { Inner = task; }

        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner { get; }

        public bool IsComplete => Inner.IsCompleted;

        public Java.Lang.Object Result => Inner.Result;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Inner.GetAwaiter();
    }
}
