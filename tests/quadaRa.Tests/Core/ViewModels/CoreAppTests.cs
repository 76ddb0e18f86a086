/*
 * Runs the Core's MvvmCross setup in the test process. PlatformDouble answers platform interfaces
 * with empty values and records every call. TestSetup registers these doubles with the Core
 * services, and it uses one double as the page presenter, so a test can see which view models were
 * shown. Each Start makes a new container and data folder, and the tests in this collection run
 * one at a time because they share the static Mvx.IoCProvider. The tests resolve every
 * registration, construct every view model, check the first page shown at start and the tabs built
 * from a local HTTP gateway's features, and check JSON texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using quadaRa.Core;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.MQTT;
using quadaRa.Core.Services.Network;
using quadaRa.Core.Services.News;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Services.Ssdp;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Shared.Native.Services.Network;
using Xunit;

namespace quadaRa.Tests.Core.ViewModels
{
    /// <summary>
    /// A platform service of 003 as a test double: every call is recorded and answered with an empty
    /// value (nothing, a finished task, a silent observable).
    /// </summary>
    public class PlatformDouble : DispatchProxy
    {
        /// <summary>
        /// Each call's method name and arguments, added under a lock on the list.
        /// </summary>
        public readonly List<(string Method, object[] Args)> Calls = new List<(string, object[])>();

        /// <summary>
        /// DispatchProxy.Create needs T to be an interface; the object it returns is also a
        /// PlatformDouble, which is why TestSetup can cast the presenter both ways.
        /// </summary>
        public static T Of<T>() => DispatchProxy.Create<T, PlatformDouble>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls) Calls.Add((method.Name, args));
            return Empty(method.ReturnType);
        }

        /// <summary>
        /// Builds the empty answer for a return type. For example, Task&lt;string[]&gt; becomes a
        /// finished task holding an empty string array, and IObservable&lt;T&gt; becomes
        /// Observable.Never, which neither emits nor completes.
        /// </summary>
        private static object Empty(Type type)
        {
            if (type == typeof(void)) return null;
            if (type == typeof(string)) return "";
            if (type == typeof(Task)) return Task.CompletedTask;
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GenericTypeArguments).Invoke(null, new[] { Empty(type.GenericTypeArguments[0]) });
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>))
                return typeof(Observable).GetMethod(nameof(Observable.Never), Type.EmptyTypes).MakeGenericMethod(type.GenericTypeArguments).Invoke(null, null);
            // A one-argument generic interface that an empty T[] implements, such as
            // IEnumerable<T> or IReadOnlyList<T>, gets an empty array; a two-argument one such as
            // a dictionary falls through to null.
            if (type.IsInterface && type.GenericTypeArguments.Length == 1 && type.IsInstanceOfType(Array.CreateInstance(type.GenericTypeArguments[0], 0)))
                return Array.CreateInstance(type.GenericTypeArguments[0], 0);
            // Any other value type gets its default, and any other class gets null.
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// 003's Setup as far as the Core needs it: the same registrations, with doubles for the platform
    /// services and the platform's page presenter.
    /// </summary>
    public class TestSetup : MvxSetup
    {
        private class Variables : CoreVariables
        {
            public override float HandsFreeVolumeMultiplier => 1;
            public override float PhoneSpeakerVolumeMultiplier => 1;
        }

        /// <summary>
        /// The casts go through object because Of&lt;T&gt; is typed as the interface, while Shown
        /// needs the recorded Calls.
        /// </summary>
        public PlatformDouble Presenter { get; } = (PlatformDouble)(object)PlatformDouble.Of<IMvxFormsPagePresenter>();

        /// <summary>A fresh container and data folder, then the setup and CoreApp.Initialize.</summary>
        public static TestSetup Start()
        {
            // A GUID in the folder name gives each Start a data folder of its own.
            var dataDir = Path.Combine(Path.GetTempPath(), "quadaRa.Tests." + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DataDirectoryVariable, dataDir);
            MvxIoCProvider.Initialize();
            var setup = new TestSetup();
            // Initialize runs the MvxSetup steps, which call the overrides below.
            setup.Initialize();
            return setup;
        }

        /// <summary>
        /// One proxy is registered as a singleton, so every resolve of T gets the same recorder.
        /// </summary>
        private static void Double<T>() where T : class => Mvx.IoCProvider.RegisterSingleton(PlatformDouble.Of<T>());

        protected override void InitializeFirstChance()
        {
            var ioc = Mvx.IoCProvider;
            CoreTestSetup.Register();
            ioc.RegisterSingleton<IMvxLog>(CoreTestSetup.Logger);
            ioc.RegisterSingleton<IVariables>(new Variables());
            Double<IFileAccess>(); Double<ILegacyStore>(); Double<IDeviceInfoService>(); Double<IOrientationDetectionService>();
            ioc.LazyConstructAndRegisterSingleton<INewsService, NewsService>();
            ioc.LazyConstructAndRegisterSingleton<IFloorCallService, FloorCallService>();
            // Unlike Double, RegisterType makes a new MQTT client double at each resolve.
            ioc.RegisterType(() => PlatformDouble.Of<IMQTTClient>());
            Double<IBackgroundService>(); Double<IBasicPermissions>(); Double<INotificationPermission>(); Double<IReceiveBootCompletedPermission>();
            ioc.LazyConstructAndRegisterSingleton<ITrackingPermission, AlwaysDeniedTrackingPermission>();
            Double<IIpAddressResolver>();
            ioc.LazyConstructAndRegisterSingleton<IPortChecker, PortChecker>();
        }

        protected override IMvxViewsContainer InitializeViewsContainer()
        {
            var container = new AbstractViewContainer();
            // The same container is registered under IDorviLix and under IMvxViewsContainer.
            Mvx.IoCProvider.RegisterSingleton<IDorviLix>(container);
            Mvx.IoCProvider.RegisterSingleton<IMvxViewsContainer>(container);
            return container;
        }

        protected override IMvxViewPresenter InitializeViewPresenter()
        {
            // The presenter double is also registered as IMvxFormsPagePresenter, so Core code
            // resolving that interface reaches the same recorder that Shown reads.
            Mvx.IoCProvider.RegisterSingleton((IMvxFormsPagePresenter)(object)Presenter);
            return (IMvxViewPresenter)(object)Presenter;
        }

        protected override IMvxApplication CreateApp() => new CoreApp();

        protected override void InitializeLastChance()
        {
            Double<IPresentationService>(); Double<IAudioOutputService>(); Double<IAudioPlayerService>(); Double<IAlarmService>();
            Double<IApplicationStateService>(); Double<IAudioRecordingService>(); Double<IGatewaySearchService>(); Double<ILanguageService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissionService, PermissionService>();
            Double<IBadgeService>(); Double<IVibrationService>(); Double<IOpenAppSettings>(); Double<INotificationPresenter>();
            Double<IBasePushNotificationService>();
            // Connectivity is the real plugin instance, not a double.
            Mvx.IoCProvider.RegisterSingleton(Plugin.Connectivity.CrossConnectivity.Current);
        }

        /// <summary>The view models the page presenter was asked to show.</summary>
        public IMvxViewModel[] Shown => Presenter.Calls.Where(c => c.Method == "Show")
            .Select(c => ((MvxViewModelInstanceRequest)c.Args[0]).ViewModelInstance).ToArray();
    }

    [Collection("Core")]
    public class CoreAppTests
    {
        [Fact]
        public void Initialize_RegistersServicesThatResolve_AndEveryViewModelConstructs()
        {
            TestSetup.Start();
            // Reads MvxIoCProvider's private _resolvers dictionary by reflection to get the list
            // of every registered type.
            var registered = (IDictionary<Type, Func<object>>)typeof(MvxIoCProvider)
                .GetField("_resolvers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Mvx.IoCProvider);
            // Every concrete, non-generic view model type in the Core assembly.
            var viewModels = typeof(CoreApp).Assembly.GetTypes()
                .Where(t => typeof(IMvxViewModel).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);

            // Failures are collected rather than thrown, so one run lists every type that fails.
            var failures = new List<string>();
            // ISipClient is built by LoginSipClientFactory from the login data; nothing resolves it
            // from the container, whose registration has no such data.
            foreach (var type in registered.Keys.Where(t => t != typeof(ISipClient)).ToList())
                Try(failures, type, () => Mvx.IoCProvider.Resolve(type));
            foreach (var type in viewModels)
                Try(failures, type, () => Mvx.IoCProvider.IoCConstruct(type));

            Assert.True(failures.Count == 0, string.Join("\n", failures));
            Assert.IsType<CoreAppStart>(Mvx.IoCProvider.Resolve<IMvxAppStart>());
        }

        private static void Try(List<string> failures, Type type, Action action)
        {
            // GetBaseException unwraps to the innermost exception, such as the one inside a
            // TargetInvocationException from reflective construction.
            try { action(); }
            catch (Exception e) { failures.Add($"{type.Name}: {e.GetBaseException().Message}"); }
        }

        /// <summary>
        /// Without setup the licence page is the first one shown; with the licence accepted,
        /// onboarding viewed, the current version stored and one account, the root tabs are.
        /// </summary>
        [Theory]
        [InlineData(false, typeof(EulaViewModel))]
        [InlineData(true, typeof(RootTabViewModel))]
        public async Task Start_ShowsTheLicenceFirst_AndTheTabsOnceSetUp(bool setUp, Type expected)
        {
            var setup = TestSetup.Start();
            if (setUp)
            {
                var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
                settings.CurrentSettings.CurrentGeneralSettings.HasAcceptedEula = true;
                settings.CurrentSettings.CurrentGeneralSettings.HasViewedOnBoarding = true;
                // Storing the current version as the last installed one means the start sees no
                // version change.
                settings.CurrentSettings.CurrentGeneralSettings.LastInstalledVersion = Mvx.IoCProvider.Resolve<IVersionService>().GetCurrentVersion();
                Mvx.IoCProvider.Resolve<IAccountManager>().AddAccount(new Account("http://127.0.0.1:9", "user", "secret".AsSecureString()));
            }

            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();

            // Exactly one view model was shown, and it has the expected type.
            Assert.Equal(expected, Assert.Single(setup.Shown).GetType());
        }

        [Fact]
        public async Task RootTabs_AreTheFeaturesOfTheLoggedInGateway()
        {
            // The local gateway reports sipCalls off and packetBox on, and the test expects
            // DeliveryViewModel as the only tab.
            using var gateway = new Gateway("{\"sipCalls\":false,\"packetBox\":true}");
            var setup = TestSetup.Start();
            var account = new Account(gateway.Url, "user", "secret".AsSecureString());
            var accounts = Mvx.IoCProvider.Resolve<IAccountManager>();
            accounts.AddAccount(account);
            accounts.ActivateAccount(account);
            await Mvx.IoCProvider.Resolve<IGalreRo>().Login(account);

            // Navigation reaches the presenter double, which records the shown view model.
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<RootTabViewModel>();
            var root = (RootTabViewModel)Assert.Single(setup.Shown);
            try
            {
                // Waits for the first non-empty tab list; Timeout throws if none comes within 10
                // seconds.
                await root.Tabs.Where(t => t.Count > 0).FirstAsync().Timeout(TimeSpan.FromSeconds(10));

                Assert.Equal(new[] { typeof(DeliveryViewModel) }, root.Tabs.Value.Select(t => t.GetType()));
            }
            finally
            {
                // The app ends with the test: its tab's periodic status check would otherwise go on saving this
                // account into the data folder of whichever test runs next (the folder is read at each save).
                root.Dispose();
                // Each tab is disposed as well, not only the root.
                root.Tabs.Value.ForEach(tab => tab.DisposeIfDisposable());
            }
        }

        private class Texts : ILanguageService
        {
            public SupportedLanguage GetSystemLanguage() => SupportedLanguage.German;
            /// <summary>
            /// Only German has texts here; any other language gets null.
            /// </summary>
            public string GetLanguageJson(SupportedLanguage lang) =>
                lang == SupportedLanguage.German ? "{\"TestCallExpectedInX\":\"Anruf in {0}\",\"OK\":\"{OK}\"}" : null;
        }

        [Fact]
        public void Texts_AreThoseOfTheSystemLanguage_FormattedWithTheArguments()
        {
            var texts = new JsonTextProvider(new Texts());

            // The placeholder {0} is replaced by the argument, giving "Anruf in 10 s".
            Assert.Equal("Anruf in 10 s", texts.Translate("TestCallExpectedInX", "10 s"));
            // With no arguments the text comes back unchanged, braces included.
            Assert.Equal("{OK}", texts.Translate("OK"));
            // A key with no text comes back as the key itself.
            Assert.Equal("Missing", texts.Translate("Missing"));
        }

        /// <summary>A gateway on 127.0.0.1: its status, the given features, and an empty list for anything else.</summary>
        private sealed class Gateway : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public string Url { get; }

            public Gateway(string features)
            {
                // The port comes from FreeTcpPort, and the listener serves everything under this
                // base URL.
                Url = $"http://127.0.0.1:{Jobs.JobGateway.FreeTcpPort()}";
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                // Serves requests in the background for as long as the listener is listening.
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        var ctx = await _listener.GetContextAsync();
                        var path = ctx.Request.Url.AbsolutePath;
                        // Chosen by path suffix: /status gets a device name and version,
                        // /ipclient/feature gets the features given to the constructor, and any
                        // other path gets an empty JSON list.
                        var body = path.EndsWith("/status") ? "{\"deviceName\":\"Door\",\"softwareVersion\":\"1.9.2\"}"
                            : path.EndsWith("/ipclient/feature") ? features : "[]";
                        var bytes = Encoding.UTF8.GetBytes(body);
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }
    }
}
