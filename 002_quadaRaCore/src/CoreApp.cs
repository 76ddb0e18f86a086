/*
 * Sets up the app's MvvmCross startup: Initialize fills the IoC container with services, factory
 * delegates and per-resolve RTP and SIP types, then names CoreAppStart as the app start. Most
 * services are lazy singletons, so none is built until something resolves it;
 * StartStandaloneServices forces four of them into being once the container is filled.
 * CreateDefaultViewModelLocator adds landscape and tablet page variants to IDorviLix, and
 * GetViewModelMapping uses reflection to pair each default page with its view model. The nested
 * hint classes carry a key in their presentation values, and two of them also carry a target type
 * for a presenter to act on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using quadaRa.Core.Delegates;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Caching;
using quadaRa.Core.Services.Config;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.MQTT;
using quadaRa.Core.Services.MQTT.Parser;
using quadaRa.Core.Services.Network;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Services.Rtp;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Services.SmartHome;
using quadaRa.Core.Services.SmartHome.Factories;
using quadaRa.Core.Services.Standalone;
using quadaRa.Core.Services.Video;
using Acr.UserDialogs;

using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using quadaRa.Core.Common;
using quadaRa.Core.Pages.Tablet.Landscape;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using quadaRa.Core.ViewModels.AccountManagement;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Http;

namespace quadaRa.Core
{
    public class CoreApp : MvxApplication
    {
        /// <summary>
        /// Set by the constructor, so it stays null until MvvmCross creates the app, and a second
        /// construction replaces it.
        /// </summary>
        public static CoreApp Instance { get; private set; }

        public CoreApp()
        {
            Instance = this;
        }

        /// <summary>
        /// The expression body builds a new list on every read, so callers cannot change a shared
        /// copy, and each read allocates again.
        /// </summary>
        public static IEnumerable<Type> PortraitOnlyOnPhone => new List<Type>
        {
            typeof(EulaViewModel),
            typeof(GatewaySearchViewModel),
            typeof(IPGatewaySearchViewModel),
            typeof(DemoModeStartViewModel),
            typeof(LoginViewModel),
            typeof(RootTabViewModel),
            typeof(ForgotPasswordViewModel),
            typeof(ConfigViewModel),
            typeof(EditConnectionViewModel),
            typeof(GeneralViewModel),
            typeof(GatewaySearchViewModel),
            typeof(DoorbellViewModel),
            typeof(SoundViewModel),
            typeof(LogViewModel),
            typeof(AboutViewModel)
        };

        /// <summary>
        /// Every registration sits in one try block. A failure is written to the console, because
        /// the logger may not be resolvable yet, and then rethrown so that it cannot pass unseen.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                base.Initialize();
                // A lazy singleton is constructed on its first resolve and that one instance is
                // returned to every later resolve.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeveloperModeService, DeveloperModeService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISecureStore, SecureStore>();
                // No new dialog service is made here; the factory hands back the library's static
                // instance.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserDialogs>(() => Acr.UserDialogs.UserDialogs.Instance);
                // Unlike its neighbours, this uses RegisterSingleton with a factory, which still
                // yields one CachingService shared by every resolve.
                Mvx.IoCProvider.RegisterSingleton<ICachingService>(() => new CachingService());
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxTextProvider, JsonTextProvider>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IConfigSettingAvailability, ConfigSettingAvailability>();
                // The lambda given to ApiFactory turns a base URL into a new DefaultApi, so one
                // factory can serve clients for different addresses.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPClient.ApiFactory>(() => new IPClient.ApiFactory(baseUrl => new IPClient.Api.DefaultApi(baseUrl)));
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApi, Api>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGalreRo, GalreRo>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAccountManager, AccountManager>();
                // IAccountSelector and IGalreRo share one instance. The cast needs GalreRo
                // to stay the type registered for IGalreRo, or the first resolve of
                // IAccountSelector throws InvalidCastException.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAccountSelector>(() => (GalreRo)Mvx.IoCProvider.Resolve<IGalreRo>());
                // Until something resolves this service, its constructor does not run;
                // StartStandaloneServices is what resolves it.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISelfSignedCertificateValidationService, SelfSignedCertificateValidationService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMainThreadRunner, MainThreadRunner>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUriService, UriService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IShareService, ShareService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IClipboardService, ClipboardService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICallControlService, CallControlService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVideoDecodeService, VideoDecodeService>();
                // The singleton here is the delegate itself; each call of it builds a new
                // SipClient from the five given values.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<LoginSipClientFactory>(() => (hostname, port, username, password, guid) => new SipClient(hostname, port, username, password, guid));
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<RtpReceiverFactory>(() => (udpClient, payloadType) => new RtpReceiver(udpClient, payloadType));
                // Same as RtpReceiverFactory, except that the caller supplies a packet size and
                // the last two constructor arguments are fixed at 10 and 128.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<BufferedRtpReceiverFactory>(() => (udpClient, payloadType, packetSize) => new BufferedRtpReceiver(udpClient, payloadType, packetSize, 10, 128));
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<RtpSenderFactory>(() => (udpClient, endPoint, payloadType) => new RtpSender(udpClient, endPoint, payloadType));
                // Uses the RtpSender constructor that also takes a synchronizing source; the plain
                // RtpSenderFactory uses the one without it.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<RtpSyncSrcSenderFactory>(() => (udpClient, endPoint, payloadType, synchronizingSource) => new RtpSender(udpClient, endPoint, payloadType, synchronizingSource));

                // rtp
                Mvx.IoCProvider.RegisterType<IH264Depacketizer, H264Depacketizer>();
                // Each resolve opens a fresh UDP socket with no bound port given here; two
                // resolves never share one.
                Mvx.IoCProvider.RegisterType<System.Net.Sockets.UdpClient>(() => new System.Net.Sockets.UdpClient());
                Mvx.IoCProvider.RegisterType<IRtpClient, RtpClient>();
                Mvx.IoCProvider.RegisterType<IRtpSession, RtpSession>();

                // Per-resolve as well, in contrast to the three SIP call services below, which are
                // single shared instances.
                Mvx.IoCProvider.RegisterType<ISipClient, SipClient>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISipIncomingCallService, SipIncomingCallService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISipOutgoingCallService, SipOutgoingCallService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISipService, SipService>();

                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFeedbackService, FeedbackService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INetworkStatusService, NetworkStatusService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVersionService, VersionService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICallManager, CallManager>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<Converter.Parser.IVersionParser, Converter.Parser.VersionParser>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICompatibilityService, CompatibilityService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICommonApi, CommonApi>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDoorCallApiService, DoorCallApiService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPostBoxApiService, PostboxApiService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISmartHomeApiService, SmartHomeApiService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFloorCallService, FloorCallService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IShipmentNotificationHandler, ShipmentNotificationHandler>();
                // The interface and the class it maps to have different names; code that resolves
                // ILoginWhenAppComesToForeground gets a LoginActiveAccountsPeriodically.
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILoginWhenAppComesToForeground, LoginActiveAccountsPeriodically>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStatusNotificationHandler, StatusNotificationHandler>();

                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingsMigrationService, SettingsMigrationService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingsService, SettingsService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISmartHomeItemFactory, SmartHomeItemFactory>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISmartHomeService, SmartHomeService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUriParser, Services.MQTT.Parser.UriParser>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMQTTConnectionManager, MQTTConnectionManager>();

                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissionService, PermissionService>();
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMicrophonePermission, MicrophonePermission>();

                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDemoModeService, DemoModeService>();

                // MvvmCross builds CoreAppStart from the container, so every service its
                // constructor takes must be resolvable by the time the app starts.
                RegisterCustomAppStart<CoreAppStart>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in CoreApp.Initialize(): {ex.ToLongMessage()}\n{ex.StackTrace}");
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Each Resolve result is dropped; the calls only make the lazy singletons construct, so
        /// their constructors can begin their work. Calling this again returns the existing
        /// instances and builds nothing new. It must run after Initialize, or the resolves fail.
        /// </summary>
        public void StartStandaloneServices()
        {
            Mvx.IoCProvider.Resolve<ISelfSignedCertificateValidationService>();
            Mvx.IoCProvider.Resolve<ILoginWhenAppComesToForeground>();
            Mvx.IoCProvider.Resolve<IShipmentNotificationHandler>();
            Mvx.IoCProvider.Resolve<IStatusNotificationHandler>();
        }

        /// <summary>
        /// The locator is registered as the IMvxViewModelLocator singleton before it is returned,
        /// so later resolves get this same instance. IDorviLix must already be registered
        /// when this runs.
        /// </summary>
        protected override IMvxViewModelLocator CreateDefaultViewModelLocator()
        {
            var mvxViewModelLocator = new MvxDefaultViewModelLocator();
            // Both the view model and the page type are given as type arguments; the UIType
            // argument says which layouts each pairing applies to.
            var container = Mvx.IoCProvider.Resolve<IDorviLix>();
            container.Add<RootTabViewModel, RootTabPageLandscape>(UIType.TabletLandscape);
            // UIType values are combined with |, so a single call lists several layouts for the
            // same pairing.
            container.Add<WatchDoorViewModel, Pages.Landscape.WatchDoorLandscape>(UIType.Phone | UIType.Tablet | UIType.Landscape);
            container.Add<CallViewModel, Pages.Landscape.CallPageLandscape>(UIType.Phone | UIType.Tablet | UIType.Landscape);
            container.Add<CallDetailViewModel, Pages.Landscape.CallDetailPageLandscape>(UIType.Phone | UIType.Tablet | UIType.Landscape);
            Mvx.IoCProvider.RegisterSingleton<IMvxViewModelLocator>(mvxViewModelLocator);
            return mvxViewModelLocator;
        }

        /// <summary>
        /// Maps each view model to its default page, meaning any type under quadaRa.Core.Pages
        /// whose next namespace segment does not begin with Landscape or Tablet. For example,
        /// Pages.CallPage matches but Pages.Landscape.CallPageLandscape does not. Dictionary.Add
        /// throws if two default pages resolve to the same view model.
        /// </summary>
        public static IDictionary<Type, Type> GetViewModelMapping(IEnumerable<Assembly> viewAssemblies)
        {
            // FindTypeOrNull returns the view model type paired with a page, or null when it finds
            // none; those pages are filtered out below.
            var associatedTypeFinder = Mvx.IoCProvider.Resolve<IMvxViewModelTypeFinder>();
            var isDefaultView = new System.Text.RegularExpressions.Regex(@"^quadaRa\.Core\.Pages\.((?!(Landscape|Tablet)).*)");
            
            return viewAssemblies
                .SelectMany(x =>
                {
                    try
                    {
                        // GetTypes throws ReflectionTypeLoadException when some types cannot load,
                        // and the catch then drops every type of that assembly.
                        return x.GetTypes();
                    }
                    catch (Exception ex)
                    {
                        // Only the first loader exception is logged, and only when a logger
                        // already resolves; any other exception is dropped without a log entry.
                        if (ex is ReflectionTypeLoadException typeLoadException && Mvx.IoCProvider.TryResolve<ILogger>(out var logger))
                            logger.LogException(typeLoadException.LoaderExceptions.First(), "GetViewModelMapping");
                        // An empty array lets SelectMany carry on with the remaining assemblies.
                        return new System.Type[0];
                    }
                })
                .Where(x => x != null && x.Namespace != null)
                .Where(x => isDefaultView.IsMatch(x.FullName))
                .Select(x => (ViewModel: associatedTypeFinder.FindTypeOrNull(x), View: x))
                .Where(x => x.ViewModel != null)
                .Aggregate(new Dictionary<Type, Type>(), (map, kv) =>
                {
                    map.Add(kv.ViewModel, kv.View);
                    return map;
                });
        }

        /// <summary>
        /// Puts the layout's orientation, as a string, into the hint's values under the key
        /// "OrientationPresentationChangeHint".
        /// </summary>
        public class OrientationPresentationChangeHint : MvxPresentationHint
        {
            public OrientationPresentationChangeHint(UIType orientation) : base(new Dictionary<string, string>
                {
                    {"OrientationPresentationChangeHint", orientation.JustOrientation().ToString()}
                })
            {
            }

            /// <summary>
            /// With no orientation given, the hint's values are left empty.
            /// </summary>
            public OrientationPresentationChangeHint() : base(new Dictionary<string, string>())
            { }
        }

        public class ClearBackstackPresentationHint : MvxPresentationHint
        {
            /// <summary>
            /// Null when the hint is built without an argument.
            /// </summary>
            public Type ClearUntilViewModel { get; }

            public ClearBackstackPresentationHint(Type clearUntilPageHasViewModel = null) : base(
                new Dictionary<string, string>
                {
                    {"ClearBackstackPresentationHint", "ClearBackstackPresentationHint"}
                })
            {
                ClearUntilViewModel = clearUntilPageHasViewModel;
            }
        }

        public class ReloadPagePresentationHint : MvxPresentationHint
        {
            /// <summary>
            /// Null by default; the constructor accepts either a page type or a view model type.
            /// </summary>
            public Type PageOrViewModelType { get; }

            public ReloadPagePresentationHint(Type pageOrViewModelType = null) : base(
                new Dictionary<string, string>
                {
                    {"ReloadPagePresentationHint", "ReloadPagePresentationHint"}
                })
            {
                PageOrViewModelType = pageOrViewModelType;
            }
        }
    }
}
