// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: Context
// (system services, assets from AndroidHost.AssetsFolder, shared preferences in a file under
// AndroidHost.DataFolder, starting and binding services and activities), Intent, ComponentName,
// BroadcastReceiver, IServiceConnection, Resources and AssetManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// The app's view of the device. Every context of the app shares one device: its system
    /// services, files, services and activities.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";

        static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();
        static readonly Dictionary<string, SharedPreferences> Preferences = new Dictionary<string, SharedPreferences>();

        /// <summary>
        /// The system service of that name (one per device), or null for a name the device lacks.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (!SystemServices.TryGetValue(name, out var service))
                {
                    // Only these six names give a service in this stub; other names that Android
                    // serves, such as connectivity or location, give null here, whereas Android
                    // returns their manager.
                    service = name switch
                    {
                        AudioService => new Android.Media.AudioManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        NotificationService => new NotificationManager(),
                        PowerService => new PowerManager(),
                        VibratorService => new Vibrator(),
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        _ => null
                    };
                    if (service != null) SystemServices[name] = service;
                }
                return service;
            }
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual Resources Resources => Resources.System;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Looper MainLooper => Looper.MainLooper;

        /// <summary>
        /// A fixed name in this stub; on Android it is the package named in the app's manifest.
        /// </summary>
        public virtual string PackageName => "quadaRa.Droid";

        public virtual Java.IO.File FilesDir => new Java.IO.File(AndroidHost.Folder("files"));

        public virtual Java.IO.File CacheDir => new Java.IO.File(AndroidHost.Folder("cache"));

        /// <summary>
        /// The preferences file shared_prefs/&lt;name&gt;.xml in the data folder; one object per name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (Preferences)
            {
                if (!Preferences.TryGetValue(name, out var preferences))
                    Preferences[name] = preferences = new SharedPreferences(Path.Combine(AndroidHost.Folder("shared_prefs"), name + ".xml"));
                return preferences;
            }
        }

        public virtual void StartActivity(Intent intent) => ActivityManagerService.StartActivity(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent service) => ActivityManagerService.StartService(service);

        public virtual ComponentName StartForegroundService(Intent service) => ActivityManagerService.StartService(service);

        public virtual bool StopService(Intent service) => ActivityManagerService.StopService(service.Component?.Type);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => ActivityManagerService.BindService(service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => ActivityManagerService.UnbindService(conn);

    }

    /// <summary>
    /// A context that hands its work to a base context (the application for the app's components).
    /// </summary>
    public class ContextWrapper : Context
    {
        Context _base;

        public ContextWrapper(Context @base) { _base = @base; }

        protected ContextWrapper() { }

        public Context BaseContext => _base ?? Application.Context;

        internal void AttachBaseContext(Context @base) => _base = @base;
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        ContentResolver() { }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            Type = type;
            PackageName = context?.PackageName ?? Application.Context.PackageName;
        }

        internal Type Type { get; }

        public string PackageName { get; }

        public string ClassName => Type.FullName;

        public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
    }

    [Flags]
    public enum ActivityFlags
    {
        FromBackground = 0x4,
        ReorderToFront = 0x20000,
        ClearTask = 0x8000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public enum FileCreationMode
    {
        Private = 0,
        Append = 0x8000
    }

    /// <summary>
    /// A request to start an activity, a service or a broadcast receiver, with an action and extras.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        Bundle _extras;

        public Intent() { }

        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public Intent(Intent other)
        {
            Action = other.Action;
            Component = other.Component;
            Flags = other.Flags;
            _extras = other._extras == null ? null : new Bundle(other._extras);
        }

        public string Action { get; set; }

        public ComponentName Component { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>
        /// A copy of the extras, or null when there are none.
        /// </summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            (_extras ??= new Bundle()).PutBoolean(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (_extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            (_extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        internal void ReplaceExtras(Bundle extras) => _extras = extras == null ? null : new Bundle(extras);

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.ClassName} flg={Flags} }}";
    }

    /// <summary>
    /// Receives broadcast intents on the main thread.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Name { get; set; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();

        void Apply();
    }

    /// <summary>
    /// Preferences kept in an XML file, as Android keeps them: &lt;map&gt; with one element per value.
    /// </summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string _path;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            foreach (var element in XDocument.Load(path).Root.Elements())
            {
                var key = (string)element.Attribute("name");
                _values[key] = element.Name.LocalName switch
                {
                    "string" => element.Value,
                    "boolean" => (bool)element.Attribute("value"),
                    "int" => (int)element.Attribute("value"),
                    _ => (object)(string)element.Attribute("value")
                };
            }
        }

        T Get<T>(string key, T defValue)
        {
            // A key that holds a value of another type gives defValue here, whereas Android's
            // getString throws ClassCastException.
            lock (_values) return _values.TryGetValue(key, out var value) && value is T t ? t : defValue;
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>
        /// Applies the changes (a null value removes the key) and writes the file.
        /// </summary>
        void Write(Dictionary<string, object> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null) _values.Remove(change.Key);
                    else _values[change.Key] = change.Value;
                }
                var map = new XElement("map", _values.Select(pair => pair.Value switch
                {
                    string s => new XElement("string", new XAttribute("name", pair.Key), s),
                    bool b => new XElement("boolean", new XAttribute("name", pair.Key), new XAttribute("value", b ? "true" : "false")),
                    _ => new XElement("int", new XAttribute("name", pair.Key), new XAttribute("value", pair.Value))
                }));
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(_path);
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _preferences;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            internal Editor(SharedPreferences preferences) { _preferences = preferences; }

            ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public bool Commit()
            {
                // A failed save throws from Write here, so this Commit only ever returns true,
                // whereas Android's commit returns false when the write fails.
                _preferences.Write(_changes);
                return true;
            }

            /// <summary>
            /// Writes the file before returning, whereas Android's apply updates memory at once and
            /// writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>
    /// The device's resources: its display metrics, configuration and the system dimensions
    /// (status and navigation bar heights) an app may look up by name.
    /// </summary>
    public sealed class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Only these two system dimensions exist in this stub, at fixed dp values; any other name
        /// gives 0 from GetIdentifier, while Android resolves all its resources and takes the bar
        /// heights from the device.
        /// </summary>
        static readonly (string name, string type, string package, float dp)[] Dimensions =
        {
            ("status_bar_height", "dimen", "android", 24),
            ("navigation_bar_height", "dimen", "android", 48)
        };

        public static Resources System { get; } = new Resources();

        Resources() { }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// The id of the named resource, 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var index = Array.FindIndex(Dimensions, d => d.name == name && d.type == defType && d.package == defPackage);
            return index < 0 ? 0 : 0x01050000 + index;
        }

        public int GetDimensionPixelSize(int id)
        {
            var index = id - 0x01050000;
            if (index < 0 || index >= Dimensions.Length) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return (int)(Dimensions[index].dp * DisplayMetrics.Density + 0.5f);
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    /// <summary>
    /// The app's assets: the files under AndroidHost.AssetsFolder.
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        AssetManager() { }

        static string PathOf(string fileName)
        {
            var folder = AndroidHost.AssetsFolder;
            var path = folder == null ? null : Path.Combine(folder, fileName.TrimStart('/'));
            if (path == null || !File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return path;
        }

        public Stream Open(string fileName) => File.OpenRead(PathOf(fileName));

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = PathOf(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new FileInfo(path).Length);
        }

        /// <summary>
        /// The names of the files and folders in an asset folder; none for a missing folder.
        /// </summary>
        public string[] List(string path)
        {
            var folder = AndroidHost.AssetsFolder == null ? null : Path.Combine(AndroidHost.AssetsFolder, path.Trim('/'));
            if (folder == null || !Directory.Exists(folder)) return new string[0];
            return Directory.EnumerateFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    public sealed class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long startOffset, long length)
        {
            FileDescriptor = fileDescriptor;
            StartOffset = startOffset;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset { get; }

        public long Length { get; }
    }
}
