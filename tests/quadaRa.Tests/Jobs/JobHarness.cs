using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android;
using Android.App;
using MvvmCross;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Standalone;
using quadaRa.Core.ViewModels;
using quadaRa.Core.Utils;
using quadaRa.Droid;
using quadaRa.Tests.Droid;
using Xamarin.Essentials;
using Xunit;

namespace quadaRa.Tests.Jobs
{
    /// <summary>
    /// The gateway stand-in (stubs/Gateway) in the test process, on free ports of 127.0.0.1, until
    /// disposed. Its log lines are kept (what it received and did).
    /// </summary>
    internal sealed class JobGateway : IDisposable
    {
        private readonly List<string> _log = new List<string>();

        public Gateway.Device Device { get; }

        /// <summary>The address a user types into the app: http://127.0.0.1:&lt;port&gt;.</summary>
        public string Url => $"http://127.0.0.1:{Device.Settings.HttpPort}";

        public int SipPort => Device.Settings.SipPort;

        /// <param name="ssdpPort">The SSDP port; the app searches on 1900, other tests leave it to a free one.</param>
        /// <param name="options">More settings, as command-line options ("--software-version", "1.8.0"); they win over the free ports.</param>
        public JobGateway(int? ssdpPort = null, params string[] options)
        {
            var data = Directory.CreateTempSubdirectory("quadaRa-gateway-").FullName;
            var args = new List<string>(options)
            {
                "--http-port", FreeTcpPort().ToString(), "--https-port", FreeTcpPort().ToString(),
                "--sip-port", FreeTcpPort().ToString(), "--sip-tls-port", FreeTcpPort().ToString(), "--mqtt-port", FreeTcpPort().ToString(),
                "--ssdp-port", (ssdpPort ?? FreeUdpPort()).ToString(), "--push-port", AndroidHost.PushPort.ToString(),
                "--data-dir", data
            };
            Gateway.Program.Logged += OnLogged;
            Device = new Gateway.Device(Gateway.Settings.Load(args.ToArray()));
        }

        private void OnLogged(string line)
        {
            lock (_log) _log.Add(line);
        }

        /// <summary>The lines logged so far.</summary>
        public string[] Log
        {
            get { lock (_log) return _log.ToArray(); }
        }

        /// <summary>True once a logged line contains the text (bounded wait).</summary>
        public bool Logged(string text, int seconds = 10) => Jobs.WaitFor(() => Log.Any(l => l.Contains(text)), seconds);

        /// <summary>
        /// The app closes first, while the gateway still answers: no call of it is left retrying against
        /// a gone gateway, to save the old app's settings into the next test's data folder when it ends.
        /// </summary>
        public void Dispose()
        {
            JobApp.Close();
            Gateway.Program.Logged -= OnLogged;
            Device.Dispose();
        }

        public static int FreeTcpPort() => FreePort(port =>
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
        });

        private static int FreeUdpPort() => FreePort(port => new UdpClient(new IPEndPoint(IPAddress.Loopback, port)).Dispose());

        private static int _lastPort = 20000;

        /// <summary>
        /// The next port of this process that the bind takes now. A port that the system picks (port 0) and gets back
        /// can go to the next pick, or to any socket that binds to 0 or connects, before its user binds it. These
        /// ports lie below the system's range for such picks (32768 and up), and each is handed out once.
        /// </summary>
        private static int FreePort(Action<int> bind)
        {
            while (true)
            {
                var port = Interlocked.Increment(ref _lastPort);
                try
                {
                    bind(port);
                    return port;
                }
                catch (SocketException)
                {
                    // another program holds it
                }
            }
        }
    }

    /// <summary>
    /// The demo mode's fixed host names and the news host reached on the gateway stand-in without resolving them:
    /// while this lives, the system's web proxy (and HttpClient's) is an HTTP CONNECT proxy on 127.0.0.1 that tunnels
    /// these hosts to the gateway's HTTPS port and refuses any other host; requests to this machine bypass it. The
    /// gateway's certificate is trusted by the test process (SSL_CERT_FILE in the tests' run settings).
    /// </summary>
    internal sealed class DemoHosts : IDisposable
    {
        private static readonly string[] Hosts = { "1.devices.vendor.example", Account.DemoDomain, "news.vendor.example" };
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly IWebProxy _previous = WebRequest.DefaultWebProxy;
        private readonly IWebProxy _previousHttp;
        private readonly int _httpsPort;

        public DemoHosts(JobGateway gateway)
        {
            _httpsPort = gateway.Device.Settings.HttpsPort;
            _listener.Start();
            // JobApp puts its own HttpClient proxy in place first, when first used.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(JobApp).TypeHandle);
            _previousHttp = System.Net.Http.HttpClient.DefaultProxy;
            WebRequest.DefaultWebProxy = System.Net.Http.HttpClient.DefaultProxy =
                new WebProxy("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port) { BypassProxyOnLocal = true };
            _ = Accept();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Tunnel(client);
            }
        }

        private async Task Tunnel(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var request = new StringBuilder();
                var one = new byte[1];
                while (!request.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(one) == 1)
                    request.Append((char)one[0]);
                var words = request.ToString().Split(' '); // CONNECT host:443 HTTP/1.1
                if (words.Length < 2 || words[0] != "CONNECT" || !Hosts.Contains(words[1].Split(':')[0]))
                {
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\n\r\n"));
                    return;
                }
                using var gateway = new TcpClient();
                await gateway.ConnectAsync(IPAddress.Loopback, _httpsPort);
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                var upstream = gateway.GetStream();
                await Task.WhenAny(stream.CopyToAsync(upstream), upstream.CopyToAsync(stream));
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _previous;
            System.Net.Http.HttpClient.DefaultProxy = _previousHttp;
            _listener.Stop();
        }
    }

    /// <summary>
    /// The app on the Android stand-in, started afresh for a test: a new data folder (a first start) unless restarted,
    /// a new container filled by 003's real Setup (as DroidApp does), and a screen that answers dialogs
    /// and permission requests.
    /// </summary>
    internal static class JobApp
    {
        public static JobScreen Screen { get; private set; }

        private static List<Xamarin.Forms.Page> _onScreen = new List<Xamarin.Forms.Page>();

        /// <summary>
        /// A port on this machine that takes no connection: HttpClient's proxy, so that the app's requests to
        /// outside hosts (the news URL) are refused here and no test looks a name up.
        /// </summary>
        private static readonly Socket NoProxy = NoWhere();

        private static Socket NoWhere()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            System.Net.Http.HttpClient.DefaultProxy = new WebProxy("127.0.0.1", ((IPEndPoint)socket.LocalEndPoint).Port) { BypassProxyOnLocal = true };
            return socket;
        }

        /// <param name="restart">Keeps the data folder of the app started before: the app starts again after it was closed.</param>
        public static void Start(bool restart = false)
        {
            DroidApp.Start();
            // The main looper waits while one app gives way to the next, so that nothing left of the
            // old app runs on it against a container not yet filled.
            var paused = new ManualResetEventSlim();
            var swapped = new ManualResetEventSlim();
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                paused.Set();
                swapped.Wait(TimeSpan.FromSeconds(30));
            });
            paused.Wait(TimeSpan.FromSeconds(10));
            try
            {
                _close?.Invoke();
                // Pages finalized later look for the logger: what is garbage by now goes while the
                // container still holds it.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (!restart)
                    AndroidHost.DataFolder = Directory.CreateTempSubdirectory("quadaRa-job-").FullName;
                MvxIoCProvider.Initialize();
                // As on the phone, whatever other tests ran first: Async keeps the schedulers of the
                // first container it meets, and the Core tests put their own Forms platform in place.
                typeof(Async).GetField("_schedulers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                Xamarin.Forms.Device.PlatformServices = (Xamarin.Forms.Internals.IPlatformServices)Activator.CreateInstance(
                    typeof(AndroidHost).Assembly.GetType("Xamarin.Forms.Platform.Android.AndroidPlatformServices"), nonPublic: true);
                _onScreen = new List<Xamarin.Forms.Page>();
                var setup = new Setup();
                setup.PlatformInitialize(Application.Context);
                setup.Initialize();
                // The page presenter registers itself when first used; done here, view models left
                // from an earlier app that send it hints find it.
                _ = Resolve<IMvxFormsViewPresenter>().FormsPagePresenter;
                // As the activity loads it before any page is made: the Forms application, whose resources the
                // pages look up. Made when first asked for, it could be half made on one thread while a page
                // looks for its styles on another.
                _ = Resolve<IMvxFormsViewPresenter>().FormsApplication;
            }
            finally
            {
                swapped.Set();
            }
            Screen = new JobScreen();
            UserDialogs.Host = Screen;
            EssentialsHost.Current = Screen;

            var presenter = Resolve<IMvxFormsViewPresenter>();
            var standalone = Resolve<ILoginWhenAppComesToForeground>();
            var galrero = Resolve<IGalreRo>();
            _close = () =>
            {
                // The app closes before the next one starts: its pages go, its view models (and the
                // tabs' view models) and the periodic logins end, its SIP clients unregister.
                var stack = (presenter.FormsApplication.MainPage as Xamarin.Forms.NavigationPage)?.Navigation.NavigationStack.Reverse().ToList();
                foreach (var page in stack ?? new List<Xamarin.Forms.Page>())
                {
                    ((Xamarin.Forms.IPageController)page).SendDisappearing();
                    (page.BindingContext as RootTabViewModel)?.Tabs.Value.ForEach(tab => tab.DisposeIfDisposable());
                    page.BindingContext.DisposeIfDisposable();
                }
                standalone.DisposeIfDisposable();
                foreach (var account in galrero.ActiveAccounts.Value)
                    account.Dispose();
            };
        }

        private static Action _close;

        /// <summary>Closes the app started last, if it still runs.</summary>
        public static void Close()
        {
            _close?.Invoke();
            _close = null;
        }

        public static T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        /// <summary>
        /// The phone takes pushes (its receiver on a free port, once per process, before a gateway is made) and,
        /// as FormsActivity.OnCreate does, posts its notification info with the token. Dispose ends the posting.
        /// </summary>
        public static IDisposable StartPushes()
        {
            lock (typeof(Firebase.FirebaseApp))
                if (Firebase.FirebaseApp.Instance == null)
                {
                    AndroidHost.PushPort = JobGateway.FreeTcpPort();
                    Firebase.FirebaseApp.InitializeApp(Application.Context);
                }
            var subscription = Resolve<quadaRa.Droid.Services.PushNotification.FcmPushNotificationInfoService>().OnUpdate().Subscribe();
            Resolve<quadaRa.Droid.Services.PushNotification.IPushNotificationService>().UpdateToken(null);
            return subscription;
        }

        /// <summary>The app's state as FormsActivity sets it on resume (Active), pause (Inactive) and stop (Background).</summary>
        public static void SetState(quadaRa.Core.Common.ApplicationState state) =>
            Resolve<quadaRa.Droid.Services.ActivityHelper.IActivityHelperService>().AppState = state;

        private static Xamarin.Forms.NavigationPage Navigation =>
            Resolve<IMvxFormsViewPresenter>().FormsApplication.MainPage as Xamarin.Forms.NavigationPage;

        /// <summary>The elements of the page on top of the screen, the page first.</summary>
        public static IEnumerable<Xamarin.Forms.Element> Shown() => OnMain(() => Descendants(Navigation.CurrentPage).ToList());

        private static IEnumerable<Xamarin.Forms.Element> Descendants(Xamarin.Forms.Element element) =>
            ((Xamarin.Forms.IElementController)element).LogicalChildren.SelectMany(Descendants).Prepend(element);

        /// <summary>The view models of the pages on the app's navigation stack, bottom first.</summary>
        public static IMvxViewModel[] Pages => OnMain(() =>
            Navigation?.Navigation.NavigationStack.Select(page => page.BindingContext as IMvxViewModel).ToArray() ?? Array.Empty<IMvxViewModel>());

        /// <summary>The view model of the page on top.</summary>
        public static IMvxViewModel Top => Pages.LastOrDefault();

        /// <summary>
        /// Waits until the page on top shows a T, puts it on screen (Appear) and returns its view model.
        /// </summary>
        public static T WaitForTop<T>(int seconds = 10) where T : class, IMvxViewModel
        {
            Assert.True(Jobs.WaitFor(() => Top is T, seconds), $"the top page shows {Top?.GetType().Name ?? "nothing"}, not {typeof(T).Name}");
            Appear();
            return (T)Top;
        }

        /// <summary>
        /// As the phone's screen does, on the main thread: pages that left the screen disappear, the
        /// front one first, and the navigation page and its top page appear.
        /// </summary>
        public static void Appear() => OnMain(() =>
        {
            var navigation = Navigation;
            var chain = new List<Xamarin.Forms.Page> { navigation, navigation?.CurrentPage }.Where(p => p != null).ToList();
            foreach (var page in Enumerable.Reverse(_onScreen).Where(p => !chain.Contains(p)))
                ((Xamarin.Forms.IPageController)page).SendDisappearing();
            foreach (var page in chain.Where(p => !_onScreen.Contains(p)))
                ((Xamarin.Forms.IPageController)page).SendAppearing();
            _onScreen = chain;
        });

        /// <summary>
        /// Runs the action on the main thread and waits for it, as the phone's screen runs what the user types, switches
        /// or taps: the pages' bindings take a value typed there at once, while a value set on another thread reaches
        /// them later, after their own updates, which may write the old value back.
        /// </summary>
        public static void OnMain(Action action)
        {
            if (Android.OS.Looper.MainLooper.IsCurrentThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception failure = null;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    done.Set();
                }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "the main thread is busy");
            if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(failure);
        }

        /// <summary>Reads on the main thread, where the pages change, and returns what it read.</summary>
        public static T OnMain<T>(Func<T> read)
        {
            var value = default(T);
            OnMain(() => { value = read(); });
            return value;
        }

        /// <summary>
        /// Adds and logs in an account on the gateway the way LoginViewModel does after its login:
        /// Verify, onboarding viewed, AddAccount, ActivateAccount, Login. The account's SIP port is the
        /// gateway's, as typed on the connection page, unless sipPort is false (none stored, as after a login).
        /// Returns the logged-in account (GalreRo's ActiveAccounts).
        /// </summary>
        public static async Task<IAccount> AddAccount(JobGateway gateway, string user = "user", string password = "secret", bool sipPort = true)
        {
            var galrero = Resolve<IGalreRo>();
            var account = await galrero.Verify(gateway.Url.ConvertToDomain(), user, password.AsSecureString()).Timeout(TimeSpan.FromSeconds(15));
            if (sipPort) ((Account)account).SipPort = gateway.SipPort;
            var settings = Resolve<ISettingsService>();
            settings.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = true;
            settings.Save();
            var accounts = Resolve<IAccountManager>();
            accounts.AddAccount(account);
            accounts.ActivateAccount(account);
            return await galrero.Login(account).Timeout(TimeSpan.FromSeconds(15));
        }
    }

    /// <summary>
    /// The phone's screen for the dialogs (Acr.UserDialogs) and Essentials: it keeps what was shown,
    /// presses OK at once, answers confirms with ConfirmAnswer and action sheets with ActionSheetAnswer
    /// (cancel by default), grants permissions and keeps the links, shares and mails it was handed.
    /// </summary>
    internal sealed class JobScreen : IUserDialogsHost, IEssentialsHost
    {
        private readonly List<string> _shown = new List<string>();

        public bool ConfirmAnswer { get; set; } = true;
        public Func<string[], string> ActionSheetAnswer { get; set; }

        /// <summary>Everything shown, one line each: "toast: ...", "alert: title / message", "confirm: ...", "sheet: ...", "open: uri", "share: ...", "mail: ...".</summary>
        public string[] Shown
        {
            get { lock (_shown) return _shown.ToArray(); }
        }

        public bool WaitShown(string text, int seconds = 10) => Jobs.WaitFor(() => Shown.Any(s => s.Contains(text)), seconds);

        private void Add(string line)
        {
            lock (_shown) _shown.Add(line);
        }

        public Task<bool> ShowToast(ToastConfig config, CancellationToken dismissed)
        {
            Add("toast: " + config.Message);
            return Task.FromResult(false);
        }

        public Task ShowAlert(AlertConfig config, CancellationToken dismissed)
        {
            Add($"alert: {config.Title} / {config.Message}");
            return Task.CompletedTask;
        }

        public Task<bool> ShowConfirm(ConfirmConfig config, CancellationToken dismissed)
        {
            Add($"confirm: {config.Title} / {config.Message}");
            return Task.FromResult(ConfirmAnswer);
        }

        public Task<string> ShowActionSheet(string title, string cancel, string destructive, string[] buttons, CancellationToken dismissed)
        {
            Add($"sheet: {title} / {string.Join(", ", buttons)}");
            return Task.FromResult(ActionSheetAnswer?.Invoke(buttons) ?? cancel);
        }

        public void ShowLoading(string title, MaskType? maskType) => Add("loading: " + title);

        public void HideLoading()
        {
        }

        public Task OpenAsync(Uri uri)
        {
            Add("open: " + uri);
            return Task.CompletedTask;
        }

        public Task ShareAsync(ShareTextRequest request)
        {
            Add("share: " + request.Text);
            return Task.CompletedTask;
        }

        public Task ComposeEmailAsync(EmailMessage message)
        {
            Add($"mail: {string.Join(",", message.To ?? new List<string>())} / {message.Subject}");
            return Task.CompletedTask;
        }

        public Task<PermissionStatus> CheckStatusAsync(Permissions.BasePlatformPermission permission) => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestAsync(Permissions.BasePlatformPermission permission) => Task.FromResult(PermissionStatus.Granted);
    }

    internal static class Jobs
    {
        /// <summary>Polls the condition until it holds or the time is up; its last value.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return condition();
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
