// Stand-in for the smaller namespaces of Mono.Android that 003_quadaRaDroid calls: Android (Manifest),
// Android.Runtime, Android.Util (Log writes logcat.txt in the data folder; DisplayMetrics),
// Android.Net.Wifi (WifiManager: 127.0.0.1 on Wi-Fi, records multicast locks),
// Android.Service.Notification, Android.Animation (ObjectAnimator on the main looper) and
// Android.Provider (Settings.Secure.AndroidId, kept in the data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    /// <summary>
    /// The log (logcat): lines appended to logcat.txt in the app's data folder.
    /// </summary>
    public static class Log
    {
        static readonly object Lock = new object();

        static int Write(char priority, string tag, string msg)
        {
            var line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {Environment.ProcessId,5} {Environment.CurrentManagedThreadId,5} {priority} {tag}: {msg}{Environment.NewLine}";
            lock (Lock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(AndroidHost.Folder(""), "logcat.txt"), line);
                }
                catch (IOException)
                {
                }
            }
            return line.Length;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }

    /// <summary>
    /// The display: 1080×2160 pixels at density 2.75 on the stand-in phone.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 2160;

        public float Density { get; set; } = 2.75f;
    }
}

namespace Android.Net.Wifi
{
    public sealed class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo() { }

        /// <summary>
        /// The phone's IPv4 address as Android gives it: the first octet in the lowest byte. The
        /// stand-in phone's Wi-Fi is this machine's loopback, 127.0.0.1.
        /// </summary>
        public int IpAddress => 127 | (0 << 8) | (0 << 16) | (1 << 24);
    }

    /// <summary>
    /// The Wi-Fi service: connection info, and the multicast locks the app takes (MulticastLocks).
    /// </summary>
    public sealed class WifiManager : Java.Lang.Object
    {
        readonly List<MulticastLock> _locks = new List<MulticastLock>();

        internal WifiManager() { }

        public WifiInfo ConnectionInfo { get; } = new WifiInfo();

        /// <summary>Stand-in: every multicast lock the app created.</summary>
        public IReadOnlyList<MulticastLock> MulticastLocks
        {
            get { lock (_locks) return _locks.ToList(); }
        }

        public MulticastLock CreateMulticastLock(string tag)
        {
            var multicastLock = new MulticastLock(tag);
            lock (_locks) _locks.Add(multicastLock);
            return multicastLock;
        }

        public sealed class MulticastLock : Java.Lang.Object
        {
            int _count;

            internal MulticastLock(string tag) { Tag = tag; }

            public string Tag { get; }

            public bool IsHeld => _count > 0;

            public void Acquire() => _count++;

            public void Release()
            {
                if (_count == 0) throw new Java.Lang.RuntimeException("MulticastLock under-locked " + Tag);
                _count--;
            }
        }
    }
}

namespace Android.Service.Notification
{
    public sealed class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
            PostTime = Java.Lang.JavaSystem.CurrentTimeMillis();
        }

        public int Id { get; }

        public Android.App.Notification Notification { get; }

        public long PostTime { get; }
    }
}

namespace Android.Animation
{
    /// <summary>
    /// Animates an int property of a target (found by name) on the main looper, easing in and out.
    /// </summary>
    public class ObjectAnimator : Java.Lang.Object
    {
        const int FrameMillis = 16;
        readonly object _target;
        readonly PropertyInfo _property;
        readonly int[] _values;
        long _startedAt;
        int _run;

        ObjectAnimator(object target, string propertyName, int[] values)
        {
            _target = target;
            _property = target.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            _values = values;
        }

        public static ObjectAnimator OfInt(Java.Lang.Object target, string propertyName, params int[] values) => new ObjectAnimator(target, propertyName, values);

        long Duration { get; set; } = 300;

        public ObjectAnimator SetDuration(long duration)
        {
            Duration = duration;
            return this;
        }

        public void Start()
        {
            var run = ++_run;
            new Handler(Looper.MainLooper).Post(() =>
            {
                _startedAt = Environment.TickCount64;
                Frame(run);
            });
        }

        void Frame(int run)
        {
            if (run != _run) return;
            var fraction = Duration <= 0 ? 1 : Math.Min(1, (Environment.TickCount64 - _startedAt) / (double)Duration);
            var eased = Math.Cos((fraction + 1) * Math.PI) / 2 + 0.5;
            var position = eased * (_values.Length - 1);
            var index = Math.Min((int)position, _values.Length - 2);
            var value = _values.Length == 1 ? _values[0] : (int)Math.Round(_values[index] + (_values[index + 1] - _values[index]) * (position - index));
            _property?.SetValue(_target, value);
            if (fraction < 1) new Handler(Looper.MainLooper).PostDelayed(() => Frame(run), FrameMillis);
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The device's settings; the Android id is 16 hex digits made on first use and kept
            /// in the data folder.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                lock (typeof(Secure))
                {
                    var path = Path.Combine(AndroidHost.Folder(""), "android_id");
                    if (!File.Exists(path))
                        File.WriteAllText(path, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                    return File.ReadAllText(path).Trim();
                }
            }
        }
    }
}
