// Stand-in only (no Android counterpart): the settings of the stand-in device that the phone program
// (or a test) fills before the app starts, each defaulting to an environment variable, and the
// phone's buttons: launch, home, return, back, and switching it on (boot).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android
{
    /// <summary>
    /// Where the stand-in device keeps the app's files and where its microphone listens.
    /// </summary>
    public static class AndroidHost
    {
        /// <summary>
        /// The app's data folder (files/, cache/, shared_prefs/, sound/, logcat.txt), shared with
        /// Xamarin.Essentials' stand-in: QUADARA_DATA_DIR, else quadaRa in the user's local
        /// application data, kept between runs like a phone's storage. Setting it sets
        /// QUADARA_DATA_DIR for this process, and the app's documents folder (Documents).
        /// </summary>
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("QUADARA_DATA_DIR");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "quadaRa")
                    : folder;
            }
            set
            {
                Environment.SetEnvironmentVariable("QUADARA_DATA_DIR", value);
                Documents();
            }
        }

        /// <summary>
        /// Environment.SpecialFolder.MyDocuments, which .NET on Linux reads from XDG_DOCUMENTS_DIR, is the app's
        /// files folder, as on Android; set when the app's process starts (Application) and when DataFolder changes.
        /// </summary>
        internal static void Documents() => Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Folder("files"));

        /// <summary>
        /// The app's assets (what Context.Assets reads): ANDROID_ASSETS_DIR, else the Assets folder
        /// next to the program (the app's build copies its assets there), else none.
        /// </summary>
        public static string AssetsFolder { get; set; } = Environment.GetEnvironmentVariable("ANDROID_ASSETS_DIR")
            ?? (Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Assets")) ? Path.Combine(AppContext.BaseDirectory, "Assets") : null);

        /// <summary>
        /// A WAV file the microphone (AudioRecord) plays into the app: ANDROID_MIC_WAV, else silence.
        /// </summary>
        public static string MicrophoneWav { get; set; } = Environment.GetEnvironmentVariable("ANDROID_MIC_WAV");

        /// <summary>
        /// The port on 127.0.0.1 where the phone takes push messages (the push cloud stand-in posts
        /// them to /push): ANDROID_PUSH_PORT, else 8091. The push token names it after its last ':'.
        /// </summary>
        public static int PushPort { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("ANDROID_PUSH_PORT"), out var port) ? port : 8091;

        /// <summary>
        /// The activity on top of the app's stack (null when none is open).
        /// </summary>
        public static Activity TopActivity => ActivityManagerService.Top;

        /// <summary>
        /// Starts the app as the launcher does: its activity marked MainLauncher, on the main looper.
        /// </summary>
        public static void Launch(Assembly app)
        {
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new ActivityNotFoundException("no MainLauncher activity in " + app.GetName().Name);
            Application.Context.StartActivity(new Intent(Application.Context, launcher).SetAction("android.intent.action.MAIN").AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>The home button: the app goes to the background.</summary>
        public static void Home() => ActivityManagerService.Home();

        /// <summary>Back to the app from the launcher.</summary>
        public static void Return() => ActivityManagerService.Return();

        /// <summary>The back button, handed to the top activity on the main looper.</summary>
        public static void Back() => new Handler(Looper.MainLooper).Post(() => ActivityManagerService.Top?.OnBackPressed());

        /// <summary>
        /// Switching the phone on: the boot-completed broadcast goes to the app's receivers for it.
        /// </summary>
        public static void Boot(Assembly app)
        {
            foreach (var receiver in app.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) &&
                         t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionBootCompleted))))
                ActivityManagerService.SendBroadcast(new Intent(Application.Context, receiver).SetAction(Intent.ActionBootCompleted));
        }

        /// <summary>
        /// Returns the named folder under DataFolder, created when missing.
        /// </summary>
        internal static string Folder(string name)
        {
            var path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
