// Stand-in for Android.OS of Mono.Android: Looper and Handler (a main looper thread with a message
// queue), Bundle, Build, Binder, PowerManager with wake locks, Vibrator, VibrationEffect and Process.
// The device parts record what they are told.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A thread's message queue. The main looper is the thread that called PrepareMainLooper and
    /// then Loop; if none did before MainLooper is first asked for, the stand-in starts its own
    /// main thread.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly object StaticLock = new object();
        static Looper _mainLooper;
        [ThreadStatic] static Looper _myLooper;

        readonly List<(long due, long seq, Action action)> _queue = new List<(long, long, Action)>();
        long _seq;
        bool _quit;

        Looper(Thread thread) { Thread = thread; }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public static Looper MyLooper() => _myLooper;

        public static Looper MainLooper
        {
            get
            {
                lock (StaticLock)
                {
                    if (_mainLooper != null) return _mainLooper;
                    using var ready = new ManualResetEventSlim();
                    var thread = new Thread(() =>
                    {
                        Prepare();
                        _mainLooper = _myLooper;
                        ready.Set();
                        Loop();
                    }) { IsBackground = true, Name = "main" };
                    thread.Start();
                    ready.Wait();
                    return _mainLooper;
                }
            }
        }

        public static void Prepare()
        {
            if (_myLooper != null) throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
            _myLooper = new Looper(Thread.CurrentThread);
        }

        public static void PrepareMainLooper()
        {
            Prepare();
            lock (StaticLock)
            {
                if (_mainLooper != null && _mainLooper != _myLooper)
                    throw new Java.Lang.IllegalStateException("The main Looper has already been prepared.");
                _mainLooper = _myLooper;
            }
        }

        /// <summary>
        /// Runs the current thread's queue until Quit. The thread's synchronization context posts to
        /// the queue, so awaits on it come back to it. An exception in a message ends the loop (and,
        /// on the main thread, the app) as on Android.
        /// </summary>
        public static void Loop()
        {
            var looper = _myLooper ?? throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            while (looper.Next() is Action action)
                action();
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            internal LooperSynchronizationContext(Looper looper) { _looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                _looper.Enqueue(() =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                }, 0);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        public void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.PulseAll(_queue);
            }
        }

        internal bool Enqueue(Action action, long delayMillis)
        {
            lock (_queue)
            {
                if (_quit) return false;
                var due = Environment.TickCount64 + Math.Max(0, delayMillis);
                var index = _queue.FindIndex(e => e.due > due);
                var entry = (due, _seq++, action);
                if (index < 0) _queue.Add(entry); else _queue.Insert(index, entry);
                Monitor.PulseAll(_queue);
                return true;
            }
        }

        Action Next()
        {
            lock (_queue)
            {
                while (true)
                {
                    if (_quit) return null;
                    if (_queue.Count > 0)
                    {
                        var wait = _queue[0].due - Environment.TickCount64;
                        if (wait <= 0)
                        {
                            var action = _queue[0].action;
                            _queue.RemoveAt(0);
                            return action;
                        }
                        Monitor.Wait(_queue, TimeSpan.FromMilliseconds(wait));
                    }
                    else
                    {
                        Monitor.Wait(_queue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Posts work to a looper's queue.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()"))
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        Looper Looper { get; }

        public bool Post(Action action) => Looper.Enqueue(action, 0);

        public bool PostDelayed(Action action, long delayMillis) => Looper.Enqueue(action, delayMillis);
    }

    /// <summary>
    /// A map of string keys to values.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _map;

        public Bundle() { _map = new Dictionary<string, object>(); }

        public Bundle(Bundle bundle) { _map = new Dictionary<string, object>(bundle?._map ?? new Dictionary<string, object>()); }

        public void PutString(string key, string value) => _map[key] = value;

        public string GetString(string key) => _map.TryGetValue(key, out var value) ? value as string : null;

        public void PutBoolean(string key, bool value) => _map[key] = value;

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle._map) _map[pair.Key] = pair.Value;
        }

        public ICollection<string> KeySet() => _map.Keys.ToList();
    }

    public enum BuildVersionCodes
    {
        Base = 1, Donut = 4, Eclair = 5, Froyo = 8, Gingerbread = 9, Honeycomb = 11, IceCreamSandwich = 14,
        JellyBean = 16, Kitkat = 19, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27,
        P = 28, Q = 29, R = 30, S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The stand-in device runs Android 10 (API 29).
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// Only the app's own process may be killed; that ends this process at once.
        /// </summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                Environment.Exit(0);
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 0x1,
        ScreenDim = 0x6,
        ScreenBright = 0xa,
        Full = 0x1a,
        ProximityScreenOff = 0x20,
        AcquireCausesWakeup = 0x10000000,
        OnAfterRelease = 0x20000000
    }

    /// <summary>
    /// The power service: screen state and the wake locks the app created (WakeLocks).
    /// </summary>
    public sealed class PowerManager : Java.Lang.Object
    {
        readonly List<WakeLock> _wakeLocks = new List<WakeLock>();

        internal PowerManager() { }

        /// <summary>
        /// Whether the screen is on; a wake lock with AcquireCausesWakeup turns it on.
        /// </summary>
        public bool IsInteractive { get; internal set; } = true;

        /// <summary>
        /// Stand-in: every wake lock the app created, in order.
        /// </summary>
        public IReadOnlyList<WakeLock> WakeLocks
        {
            get { lock (_wakeLocks) return _wakeLocks.ToList(); }
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            var wakeLock = new WakeLock(this, levelAndFlags, tag);
            lock (_wakeLocks) _wakeLocks.Add(wakeLock);
            return wakeLock;
        }

        public sealed class WakeLock : Java.Lang.Object
        {
            readonly PowerManager _manager;
            bool _referenceCounted = true;
            int _count;
            Timer _timeout;

            internal WakeLock(PowerManager manager, WakeLockFlags flags, string tag)
            {
                _manager = manager;
                Flags = flags;
                Tag = tag;
            }

            public WakeLockFlags Flags { get; }

            public string Tag { get; }

            public bool IsHeld
            {
                get { lock (this) return _count > 0; }
            }

            public void SetReferenceCounted(bool value)
            {
                lock (this) _referenceCounted = value;
            }

            public void Acquire()
            {
                lock (this)
                {
                    _timeout?.Dispose();
                    _timeout = null;
                    _count = _referenceCounted ? _count + 1 : 1;
                }
                if (Flags.HasFlag(WakeLockFlags.AcquireCausesWakeup))
                    _manager.IsInteractive = true;
            }

            /// <summary>
            /// Holds the lock for the given milliseconds, then releases it.
            /// </summary>
            public void Acquire(long timeout)
            {
                Acquire();
                lock (this)
                    _timeout = new Timer(_ => { if (IsHeld) Release(); }, null, timeout, Timeout.Infinite);
            }

            public void Release()
            {
                lock (this)
                {
                    if (_count == 0)
                    {
                        if (_referenceCounted) throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
                        return;
                    }
                    _count = _referenceCounted ? _count - 1 : 0;
                }
            }
        }
    }

    /// <summary>
    /// A vibration: timings in milliseconds (off, on, off, ...) and the index to repeat from (-1: once).
    /// </summary>
    public sealed class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        VibrationEffect(long[] timings, int repeat, int amplitude)
        {
            Timings = timings;
            Repeat = repeat;
            Amplitude = amplitude;
        }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(new[] { 0, milliseconds }, -1, amplitude);

        public static VibrationEffect CreateWaveform(long[] timings, int repeat) => new VibrationEffect(timings, repeat, DefaultAmplitude);

        /// <summary>Stand-in: the timings in milliseconds, starting with an off time.</summary>
        public long[] Timings { get; }

        /// <summary>Stand-in: the index in Timings to repeat from, -1 for no repeat.</summary>
        public int Repeat { get; }

        public int Amplitude { get; }
    }

    /// <summary>
    /// The vibrator service: records each vibration (Vibrations) and whether it still runs.
    /// </summary>
    public sealed class Vibrator : Java.Lang.Object
    {
        readonly List<VibrationEffect> _vibrations = new List<VibrationEffect>();

        internal Vibrator() { }

        /// <summary>
        /// Stand-in: every vibration the app asked for, in order.
        /// </summary>
        public IReadOnlyList<VibrationEffect> Vibrations
        {
            get { lock (_vibrations) return _vibrations.ToList(); }
        }

        public void Vibrate(long milliseconds) => Vibrate(VibrationEffect.CreateOneShot(milliseconds, VibrationEffect.DefaultAmplitude));

        public void Vibrate(long[] pattern, int repeat) => Vibrate(VibrationEffect.CreateWaveform(pattern, repeat));

        public void Vibrate(VibrationEffect vibe)
        {
            lock (_vibrations) _vibrations.Add(vibe);
        }

        /// <summary>Stand-in: nothing vibrates, so there is nothing to stop; the requests stay recorded.</summary>
        public void Cancel()
        {
        }
    }
}
