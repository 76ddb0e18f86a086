/*
 * Configures the Android side of an MvvmCross and Xamarin.Forms app: it registers platform
 * services in the MvvmCross IoC container, builds the views container and the view presenter, and
 * hooks process-wide exception logging. InitializeFirstChance makes its registrations before
 * calling the base setup, while InitializeLastChance calls the base first, then adds more
 * services, vacuums caches and starts standalone services. The container and presenter factories
 * reuse an instance already registered, or else create one and register it under several
 * interfaces so later resolves get that same object. EvsaZa is an Android view presenter that
 * hands Show, Close and ChangePresentation requests to a lazily created Forms PagePresenter and
 * turns orientation changes into presentation hints.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Content;
using Octane.Xamarin.Forms.VideoPlayer.Android;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Views;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Forms.Platforms.Android.Core;
using MvvmCross.Forms.Platforms.Android.Views;
using MvvmCross.Binding;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.ResourceLoader;
using MvvmCross.Forms.Presenters;
using MvvmCross.Presenters;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Forms.Bindings;

using quadaRa.Core.Pages;
using quadaRa.Core.Utils;
using quadaRa.Core;
using quadaRa.Core.Services;
using quadaRa.Core.Services.News;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.MQTT;
using quadaRa.Core.Services.Network;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Services.Permissions;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Ssdp;
using quadaRa.Core.Services.Settings;
using quadaRa.Droid.Services;
using quadaRa.Shared.Native.Services.Network;
using quadaRa.Http;
using MvvmCross.Platforms.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using FFImageLoading.Forms.Platform;
using Microsoft.AppCenter.Crashes;
using quadaRa.Core.Models.Logger;
using quadaRa.Droid.Services.ActivityHelper;

namespace quadaRa.Droid
{
    /// <summary>
    /// Entry point MvvmCross uses to start this Android app, with CoreApp as the MvvmCross
    /// application and App as the Forms application; the base class calls these overrides in its
    /// own order.
    /// </summary>
    public class Setup : MvxFormsAndroidSetup<CoreApp, App>
    {
        /// <summary>
        /// Any exception from the base primary phase is written to the Android error log in its
        /// long string form and not rethrown, so startup goes on to the next phase even if this one
        /// stopped partway.
        /// </summary>
        public override void InitializePrimary()
        {
            try
            {
                base.InitializePrimary();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("doorcom", ex.ToLongString());
            }
        }
        /// <summary>
        /// Same log-and-continue handling as InitializePrimary, applied to the secondary phase.
        /// </summary>
        public override void InitializeSecondary()
        {
            try
            {
                base.InitializeSecondary();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("doorcom", ex.ToLongString());
            }
        }

        protected override void InitializeFirstChance()
        {
            // Both handlers resolve ILogger only when they fire, so they depend on the ILogger
            // registration a few lines below having already run.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // The logger is initialized with this Android assembly and its simple name, then one
            // instance is registered under both IMvxLog and ILogger, so MvvmCross logging and app
            // logging go to the same object.
            var assembly = GetType().Assembly;
            var androidAssemblyName = assembly.GetName().Name;
            var logger = new LogService();
            logger.Initialize(assembly, androidAssemblyName);
            Mvx.IoCProvider.RegisterSingleton<IMvxLog>(logger);
            Mvx.IoCProvider.RegisterSingleton<ILogger>(logger);

            // Lazy singletons are constructed on first resolve, not here, so the order of these
            // lines matters only for what gets resolved eagerly.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IKnowAllSchedulers, DroidSchedulerManager>();
            // The dialogs library receives a callback instead of an activity, so each dialog uses
            // whichever activity is on top when it is shown.
            UserDialogs.Init(() => Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVariables, DroidVariables>();

            // Services
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFileAccess, FileAccess>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILegacyStore, LegacyStore>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDeviceInfoService, DeviceInfoService>();
            // This resolves to null unless the registered IDeviceInfoService also implements
            // IOrientationDetectionService. EvsaZa's constructor calls a method on it without a
            // null check.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IOrientationDetectionService>(() => Mvx.IoCProvider.Resolve<IDeviceInfoService>() as IOrientationDetectionService);
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INewsService, NewsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFloorCallService, FloorCallService>();
            // Registered as a type rather than a singleton, so each resolve of IMQTTClient yields
            // a separate MQTTnetClient.
            Mvx.IoCProvider.RegisterType<IMQTTClient, Services.MQTTClient.MQTTnetClient>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBackgroundService, DroidBackgroundService>();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBasicPermissions, Services.Permissions.BasicPermissions>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INotificationPermission, Services.Permissions.NotificationPermission>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IReceiveBootCompletedPermission, Services.Permissions.ReceiveBootCompletedPermission>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITrackingPermission, Core.Services.Permissions.AlwaysDeniedTrackingPermission>();

            // Registered under its own concrete type, so every consumer asking for
            // HttpClientHandler shares one handler instance.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<HttpClientHandler, HttpClientHandler>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IIpAddressResolver, Services.IpAddressResolver>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPortChecker, PortChecker>();

            // Initializes the FFImageLoading cached image renderer for Forms before the base setup
            // continues.
            CachedImageRenderer.Init(true);

            // Calling base last means the base first-chance work can already resolve every
            // registration above.
            base.InitializeFirstChance();
        }

        protected override void InitializeLastChance()
        {
            // Base last-chance work runs before these registrations, so nothing it resolves can
            // depend on them.
            base.InitializeLastChance();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPresentationService, Services.PresentationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAudioOutputService, AudioOutputService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAudioPlayerService, AudioPlayer>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAlarmService, AlarmService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IApplicationStateService, Services.ApplicationStateService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAudioRecordingService, Services.AudioRecordingService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGatewaySearchService, Services.GatewaySearchService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILanguageService, Services.LanguageService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissionService, Core.Services.Permissions.PermissionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBadgeService, Services.Badge.BadgeService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IActivityHelperService, ActivityHelperService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVibrationService, Services.VibrationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAudioFocusService, AudioFocusService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IOpenAppSettings, Services.OpenAppSettings>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INotificationPresenter, Services.PushNotification.NotificationPresenter>();

            // The connectivity plugin's current instance is read at this point and registered
            // directly, not lazily.
            Mvx.IoCProvider.RegisterSingleton<IConnectivity>(Plugin.Connectivity.CrossConnectivity.Current);

            // Push Notification
            Mvx.IoCProvider.ConstructAndRegisterSingleton<Services.PushNotification.FcmPushNotificationInfoService, Services.PushNotification.FcmPushNotificationInfoService>();
            Mvx.IoCProvider.ConstructAndRegisterSingleton<Services.PushNotification.IPushNotificationService, Services.PushNotification.PushNotificationService>();
            // A per-resolve factory that returns the IPushNotificationService singleton, so both
            // interfaces lead to the same object.
            Mvx.IoCProvider.RegisterType<IBasePushNotificationService>(() => Mvx.IoCProvider.Resolve<Services.PushNotification.IPushNotificationService>());

            // Caches
            Mvx.IoCProvider.Resolve<ICachingService>()?.Vacuum(false);

            FormsVideoPlayer.Init();

            // The null-conditional call starts standalone services only when CoreApp.Instance has
            // been set; otherwise this step does nothing.
            CoreApp.Instance?.StartStandaloneServices();
        }

        /// <summary>
        /// Returns a plain new instance; EvsaZa later reads the Forms application lazily through
        /// the delegate passed in CreateViewPresenter.
        /// </summary>
        protected override Xamarin.Forms.Application CreateFormsApplication()
        {
            return new App();
        }

        protected override IMvxApplication CreateApp()
        {
            return new CoreApp();
        }

        /// <summary>
        /// EvsaZa builds its own PagePresenter in its FormsPagePresenter getter and does not go
        /// through this method.
        /// </summary>
        protected override IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            return new PagePresenter(viewPresenter);
        }

        protected override MvxBindingBuilder CreateBindingBuilder()
        {
            return new MvxAndroidBindingBuilder();
        }

        /// <summary>
        /// A container already in IoC is returned unchanged, so repeated calls yield the same
        /// object. Otherwise one SyreDor is registered under IDorviLix, IMvxAndroidViewsContainer
        /// and IMvxViewsContainer; InitializeViewLookup later resolves it through
        /// IMvxViewsContainer.
        /// </summary>
        protected override IMvxAndroidViewsContainer CreateViewsContainer(Context applicationContext)
        {
            try
            {
                if (Mvx.IoCProvider.TryResolve(out IMvxAndroidViewsContainer container))
                {
                    return container;
                }
                SyreDor newContainer = new SyreDor(applicationContext);
                // IDorviLix is registered through a factory that returns the captured instance,
                // while the other two take the instance directly; every resolve still gives the
                // same object.
                Mvx.IoCProvider.RegisterSingleton<IDorviLix>(() => newContainer);
                Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewsContainer>(newContainer);
                Mvx.IoCProvider.RegisterSingleton<IMvxViewsContainer>(newContainer);
                return newContainer;
            }
            catch (Exception ex)
            {
                // Unlike the initialize phases above, errors here are logged and then rethrown, so
                // a failure stops setup.
                Android.Util.Log.Error("doorcom", ex.ToLongString());
                throw;
            }
        }

        protected override IDictionary<Type, Type> InitializeLookupDictionary()
        {
            // CoreApp builds the view-model-to-view mapping from the assemblies this setup reports
            // as view assemblies.
            return CoreApp.GetViewModelMapping(this.GetViewAssemblies());
        }

        /// <summary>
        /// Relies on CreateViewsContainer having registered IMvxViewsContainer; the mapping is
        /// added to that shared instance, which is returned, so the base receives the same
        /// container that is registered.
        /// </summary>
        protected override IMvxViewsContainer InitializeViewLookup(IDictionary<Type, Type> viewModelViewLookup)
        {
            IMvxViewsContainer container = Mvx.IoCProvider.Resolve<IMvxViewsContainer>();
            container.AddAll(viewModelViewLookup);
            return container;
        }

        /// <summary>
        /// A presenter already in IoC is reused; otherwise the new EvsaZa is registered under three
        /// presenter interfaces. FormsApplication is passed as a delegate, so the Forms application
        /// is read only when EvsaZa first needs it.
        /// </summary>
        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            try
            {
                if (Mvx.IoCProvider.TryResolve(out IMvxAndroidViewPresenter presenter))
                {
                    return presenter;
                }

                EvsaZa newPresenter = new EvsaZa(this.GetViewAssemblies(),
                    () => FormsApplication);
                Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewPresenter>(newPresenter);
                Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(newPresenter);
                Mvx.IoCProvider.RegisterSingleton<IMvxFormsViewPresenter>(newPresenter);
                return newPresenter;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("doorcom", ex.ToLongString());
                throw;
            }
        }

        /// <summary>
        /// When the runtime reports that the process is terminating, a fatal notice is logged
        /// first, then the exception itself. ExceptionObject is cast with as, so an object that is
        /// not an Exception reaches LogException as null.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var logService = Mvx.IoCProvider.Resolve<ILogger>();
            var exception = e.ExceptionObject as Exception;

            if (e.IsTerminating)
            {
                logService.Log($"UNHANDLED EXCEPTION: sender={sender} This is a critical exception that was not caught properly.\nPlease report this to customer support.\nThe app will TERMINATE now.", LogLevel.Fatal, category: LogCategory.Other);
            }
            logService.LogException(exception, logLevel: LogLevel.Fatal, category: LogCategory.Other);
        }
        /// <summary>
        /// Inner exceptions that have no stack trace, or whose trace mentions
        /// MvxImageViewRenderer.OnElementChanged, are not logged; the rest are logged as warnings.
        /// InnerException is the first entry of InnerExceptions, so that exception passes both the
        /// first check and the loop.
        /// </summary>
        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            AggregateException exception = e.Exception;
            var logService = Mvx.IoCProvider.Resolve<ILogger>();
            if (exception != null && logService != null)
            {
                if (exception.InnerException?.StackTrace != null && !exception.InnerException.StackTrace.Contains("MvxImageViewRenderer.OnElementChanged"))
                {
                    logService.LogException(exception.InnerException, logLevel: LogLevel.Warning, category: LogCategory.Other);
                }
                foreach (var innerException in exception.InnerExceptions)
                {
                    if (innerException.StackTrace != null && !innerException.StackTrace.Contains("MvxImageViewRenderer.OnElementChanged"))
                    {
                        logService.LogException(innerException, logLevel: LogLevel.Warning, category: LogCategory.Other);
                    }
                }
            }

            // Marking the exception observed after logging keeps the runtime from escalating it as
            // unobserved.
            if (!e.Observed)
            {
                e.SetObserved();
            }
        }
    }

    /// <summary>
    /// An Android view presenter that also acts as IMvxFormsViewPresenter. Show, Close and
    /// ChangePresentation hand off to the Forms page presenter and return an already-completed true
    /// task without awaiting its result.
    /// </summary>
    public class EvsaZa : MvxAndroidViewPresenter, IMvxFormsViewPresenter
    {
        /// <summary>
        /// Factory for the Forms application; FormsApplication calls it whenever no application is
        /// cached.
        /// </summary>
        private readonly Func<Xamarin.Forms.Application> _getApplication;
        private Xamarin.Forms.Application _formsApplication;
        private IMvxFormsPagePresenter _formsPagePresenter;
        /// <summary>
        /// The delegate must not be null, but the application itself is fetched only later. Each
        /// orientation emission after the first becomes an OrientationPresentationChangeHint sent
        /// through ChangePresentation to the page presenter.
        /// </summary>
        public EvsaZa(IEnumerable<Assembly> androidViewAssemblies,
            Func<Xamarin.Forms.Application> application) : base(androidViewAssemblies)
        {
            _getApplication =
                application ?? throw new ArgumentNullException(nameof(application), "Xamarin.Forms.Application cannot be null");

            // Skip the first orientation change.
            Mvx.IoCProvider.Resolve<IOrientationDetectionService>().OnOrientationChange().Skip(1).Subscribe(orientation =>
            {
                ChangePresentation(new CoreApp.OrientationPresentationChangeHint(orientation));
            });
        }

        /// <summary>
        /// Caches the delegate's result on first read; if the delegate returns null, the next read
        /// calls it again. The setter replaces the cached value directly.
        /// </summary>
        public Xamarin.Forms.Application FormsApplication
        {
            get
            {
                if (_formsApplication == null)
                {
                    _formsApplication = _getApplication();
                }
                return _formsApplication;
            }
            set {
                _formsApplication = value;
            }
        }

        /// <summary>
        /// Show, Close, ChangePresentation and RegisterAttributeTypes all go through this getter,
        /// so whichever runs first creates the PagePresenter over this presenter. It is registered
        /// as a singleton under IMvxFormsPagePresenter, the field's declared type.
        /// </summary>
        public virtual IMvxFormsPagePresenter FormsPagePresenter
        {
            get
            {
                if (_formsPagePresenter == null)
                {
                    _formsPagePresenter = new PagePresenter(this);
                    Mvx.IoCProvider.RegisterSingleton(_formsPagePresenter);
                }
                return _formsPagePresenter;
            }
            set => this._formsPagePresenter = value;
        }

        public override Task<bool> Show(MvxViewModelRequest request)
        {
            FormsPagePresenter.Show(request);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Base Android attribute types are registered first, then the page presenter's, so both
        /// sets of presentation attributes are known.
        /// </summary>
        public override void RegisterAttributeTypes()
        {
            base.RegisterAttributeTypes();

            FormsPagePresenter.RegisterAttributeTypes();
        }

        public override Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            FormsPagePresenter.ChangePresentation(hint);
            return Task.FromResult(true);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            FormsPagePresenter.Close(viewModel);
            return Task.FromResult(true);
        }

        /// <summary>
        /// With no argument, the current activity's view model type is compared with itself, so
        /// nothing is shown. A different type sends a default request for it through Show, and
        /// therefore through the page presenter. Always returns true.
        /// </summary>
        public virtual bool ShowPlatformHost(Type hostViewModel = null)
        {
            if (hostViewModel == null)
                hostViewModel = base.GetCurrentActivityViewModelType();

            Type actViewModelType = base.GetCurrentActivityViewModelType();
            if (hostViewModel != actViewModelType)
            {
                MvxViewModelRequest defRequest = MvxViewModelRequest.GetDefaultRequest(hostViewModel);
                Show(defRequest);
            }

            return true;
        }
        /// <summary>
        /// Fragments are closed first. The current activity is then finished unless it is the Forms
        /// host activity or the splash screen, and the null-conditional call covers the case of no
        /// current activity.
        /// </summary>
        public virtual bool ClosePlatformViews()
        {
            CloseFragments();

            if (!(CurrentActivity is MvxFormsAppCompatActivity) && !(CurrentActivity is MvxSplashScreenActivity))
            {
                CurrentActivity?.Finish();
            }
            return true;
        }
    }
}
