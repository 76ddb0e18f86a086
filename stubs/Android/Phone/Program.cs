// The phone stand-in (no Android counterpart): the app is opened from the launcher, that is, its
// launcher activity is started on the main looper as Android's launcher does (or, started with `boot`,
// the phone is switched on: the boot-completed broadcast goes to the app, which is not opened); shows the
// screen as text on stdout (Screen) and takes one command a line from stdin. What the app itself writes to stdout goes
// to logcat (logcat.txt in the data folder), as on Android. Settings: AndroidHost (QUADARA_DATA_DIR,
// ANDROID_ASSETS_DIR, ANDROID_MIC_WAV, ANDROID_PUSH_PORT).
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Android;
using Android.OS;

namespace Phone
{
    public static class Program
    {
        /// <summary>The app installed on the phone.</summary>
        internal static readonly Assembly App = Assembly.Load("quadaRa.Droid");

        public static void Main(string[] args)
        {
            Screen.Out = Console.Out;
            Console.SetOut(new LogcatWriter());
            Screen.Out.WriteLine($"phone: data {AndroidHost.DataFolder} (QUADARA_DATA_DIR), assets {AndroidHost.AssetsFolder ?? "none"} (ANDROID_ASSETS_DIR), " +
                              $"microphone {AndroidHost.MicrophoneWav ?? "silence"} (ANDROID_MIC_WAV), pushes on 127.0.0.1:{AndroidHost.PushPort} (ANDROID_PUSH_PORT)");
            Screen.Out.WriteLine(Screen.Help);
            Looper.PrepareMainLooper();
            var screen = new Screen();
            new Handler(Looper.MainLooper).Post(() =>
            {
                // The app's process takes pushes from its start, as Firebase's init provider sets Firebase up on Android.
                Firebase.FirebaseApp.InitializeApp(Android.App.Application.Context);
                if (Array.IndexOf(args, "boot") >= 0) AndroidHost.Boot(App);
                else AndroidHost.Launch(App);
                screen.Start();
            });
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var command = line;
                    new Handler(Looper.MainLooper).Post(() => screen.Execute(command));
                }
                new Handler(Looper.MainLooper).Post(() => screen.Execute("quit"));
            }) { IsBackground = true, Name = "stdin" }.Start();
            Looper.Loop();
        }
    }

    /// <summary>
    /// The app's stdout: each line goes to logcat under the tag mono-stdout.
    /// </summary>
    sealed class LogcatWriter : TextWriter
    {
        readonly StringBuilder _line = new StringBuilder();

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (_line)
            {
                if (value == '\n')
                {
                    Android.Util.Log.Info("mono-stdout", _line.ToString());
                    _line.Clear();
                }
                else if (value != '\r')
                {
                    _line.Append(value);
                }
            }
        }
    }
}
