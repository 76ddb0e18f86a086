// Stand-in for the Android halves of MvvmCross and MvvmCross.Forms that 003_quadaRaDroid calls,
// built on the MvvmCross stand-in (stubs/MvvmCross): the Android setup and its Forms variant, the
// setup singleton (boot receiver and push service start the app through it), the top-activity
// tracker, the Android views container and view presenter, the binding builder, and the Forms
// activities (the splash screen that runs setup and the app start, and the activity that hosts the
// Forms application).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Binding;
using MvvmCross.Core;
using MvvmCross.Forms.Presenters;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// The activity on top of the app's stack.
    /// </summary>
    sealed class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => ActivityManagerService.Top;
    }
}

namespace MvvmCross.Platforms.Android.Binding
{
    /// <summary>
    /// Pages bind through Xamarin.Forms' own bindings, so Android adds no registrations.
    /// </summary>
    public class MvxAndroidBindingBuilder : MvxBindingBuilder
    {
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    // Nothing of it is called; 003 only imports the namespace.
    static class NamespacePlaceholder
    {
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidViewsContainer : IMvxViewsContainer
    {
        IMvxViewModel Load(Intent intent, IMvxBundle savedState);

        IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint);

        Intent GetIntentFor(MvxViewModelRequest request);

        (Intent intent, int key) GetIntentWithKeyFor(IMvxViewModel existingViewModelToUse, MvxViewModelRequest request);

        void RemoveSubViewModelWithKey(int key);
    }

    /// <summary>
    /// View models to activities: an intent for a request carries the request (or an existing view
    /// model, kept under a key) to the activity, which loads its view model from it.
    /// </summary>
    public class MvxAndroidViewsContainer : MvxViewsContainer, IMvxAndroidViewsContainer
    {
        const string RequestExtra = "MvxLaunchData";
        const string SubViewModelExtra = "MvxSubViewModelKey";
        static readonly Dictionary<int, MvxViewModelRequest> Requests = new Dictionary<int, MvxViewModelRequest>();
        static readonly Dictionary<int, IMvxViewModel> SubViewModels = new Dictionary<int, IMvxViewModel>();
        static int _nextKey;

        readonly Context _applicationContext;

        public MvxAndroidViewsContainer(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public virtual Intent GetIntentFor(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType) ?? throw new MvvmCross.Exceptions.MvxException($"No view is known for {request.ViewModelType}");
            var intent = new Intent(_applicationContext, viewType);
            lock (Requests)
            {
                var key = ++_nextKey;
                Requests[key] = request;
                intent.PutExtra(RequestExtra, key.ToString());
            }
            return intent.AddFlags(ActivityFlags.NewTask);
        }

        public virtual (Intent intent, int key) GetIntentWithKeyFor(IMvxViewModel existingViewModelToUse, MvxViewModelRequest request)
        {
            var intent = GetIntentFor(request);
            lock (Requests)
            {
                var key = ++_nextKey;
                SubViewModels[key] = existingViewModelToUse;
                intent.PutExtra(SubViewModelExtra, key.ToString());
                return (intent, key);
            }
        }

        public virtual void RemoveSubViewModelWithKey(int key)
        {
            lock (Requests) SubViewModels.Remove(key);
        }

        public virtual IMvxViewModel Load(Intent intent, IMvxBundle savedState) => Load(intent, savedState, null);

        public virtual IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint)
        {
            MvxViewModelRequest request = null;
            lock (Requests)
            {
                if (int.TryParse(intent?.GetStringExtra(SubViewModelExtra), out var subKey) && SubViewModels.TryGetValue(subKey, out var existing))
                    return existing;
                if (int.TryParse(intent?.GetStringExtra(RequestExtra), out var key)) Requests.Remove(key, out request);
            }
            request ??= viewModelTypeHint == null ? null : MvxViewModelRequest.GetDefaultRequest(viewModelTypeHint);
            if (request == null) return null;
            var loader = Mvx.IoCProvider.TryResolve(out IMvxViewModelLoader registered) ? registered : new MvxViewModelLoader();
            return loader.LoadViewModel(request, savedState);
        }
    }

    /// <summary>
    /// A splash screen: it runs the app's setup, then the app start (RunAppStartAsync).
    /// </summary>
    public abstract class MvxSplashScreenActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            RunAppStartAsync(bundle).ContinueWith(
                t => global::Android.Util.Log.Error("MvxSplashScreenActivity", t.Exception.ToString()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Starts the registered IMvxAppStart unless it has started.
        /// </summary>
        protected virtual async Task RunAppStartAsync(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart appStart) && !appStart.IsStarted)
                await appStart.StartAsync(bundle);
        }
    }

    public abstract class MvxSplashScreenActivity<TMvxAndroidSetup, TApplication> : MvxSplashScreenActivity
        where TMvxAndroidSetup : MvxAndroidSetup, new() where TApplication : class, IMvxApplication, new()
    {
        protected MvxSplashScreenActivity()
        {
            MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup));
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    /// <summary>
    /// Shows view models as activities (through the views container's intents) and closes them by
    /// finishing their activity.
    /// </summary>
    public class MvxAndroidViewPresenter : MvxAttributeViewPresenter, IMvxAndroidViewPresenter
    {
        readonly Dictionary<Activity, IMvxViewModel> _shown = new Dictionary<Activity, IMvxViewModel>();

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            AndroidViewAssemblies = androidViewAssemblies?.ToList() ?? new List<Assembly>();
        }

        protected IReadOnlyList<Assembly> AndroidViewAssemblies { get; }

        protected Activity CurrentActivity => Mvx.IoCProvider.TryResolve(out IMvxAndroidCurrentTopActivity top) ? top.Activity : null;

        public override Task<bool> Show(MvxViewModelRequest request)
        {
            var intent = Mvx.IoCProvider.Resolve<IMvxAndroidViewsContainer>().GetIntentFor(request);
            (CurrentActivity ?? Application.Context).StartActivity(intent);
            return Task.FromResult(true);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = CurrentActivity;
            lock (_shown)
            {
                if (activity == null || !_shown.TryGetValue(activity, out var shown) || shown != viewModel) return Task.FromResult(false);
                _shown.Remove(activity);
            }
            activity.Finish();
            return Task.FromResult(true);
        }

        /// <summary>
        /// The view model type of the top activity, null when it shows none.
        /// </summary>
        protected Type GetCurrentActivityViewModelType()
        {
            var activity = CurrentActivity;
            lock (_shown)
                return activity != null && _shown.TryGetValue(activity, out var viewModel) ? viewModel.GetType() : null;
        }

        /// <summary>
        /// The stand-in's activities hold no fragments: nothing to close.
        /// </summary>
        protected virtual void CloseFragments()
        {
        }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// The Android setup: the views container and view presenter of the platform, the top-activity
    /// tracker and the binding builder.
    /// </summary>
    public abstract class MvxAndroidSetup : MvxSetup
    {
        public Context ApplicationContext { get; private set; }

        public virtual void PlatformInitialize(Context applicationContext) => ApplicationContext = applicationContext;

        protected override void RegisterDefaultServices()
        {
            base.RegisterDefaultServices();
            Mvx.IoCProvider.RegisterSingleton<MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity>(new MvvmCross.Platforms.Android.MvxAndroidCurrentTopActivity());
        }

        public override void InitializeSecondary()
        {
            CreateBindingBuilder().DoRegistration();
            base.InitializeSecondary();
        }

        protected virtual MvxBindingBuilder CreateBindingBuilder() => new MvxAndroidBindingBuilder();

        protected override IMvxViewsContainer InitializeViewsContainer()
        {
            var container = CreateViewsContainer(ApplicationContext ?? Application.Context);
            if (!Mvx.IoCProvider.CanResolve<IMvxAndroidViewsContainer>()) Mvx.IoCProvider.RegisterSingleton(container);
            if (!Mvx.IoCProvider.CanResolve<IMvxViewsContainer>()) Mvx.IoCProvider.RegisterSingleton<IMvxViewsContainer>(container);
            return container;
        }

        protected virtual IMvxAndroidViewsContainer CreateViewsContainer(Context applicationContext) => new MvxAndroidViewsContainer(applicationContext);

        protected override IMvxViewPresenter InitializeViewPresenter()
        {
            var presenter = CreateViewPresenter();
            if (!Mvx.IoCProvider.CanResolve<IMvxAndroidViewPresenter>()) Mvx.IoCProvider.RegisterSingleton(presenter);
            if (!Mvx.IoCProvider.CanResolve<IMvxViewPresenter>()) Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
            return presenter;
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(GetViewAssemblies());
    }

    /// <summary>
    /// The app's one setup. Activities register their setup type; a component started without an
    /// activity (boot, push) finds the app's MvxAndroidSetup in the loaded assemblies.
    /// </summary>
    public class MvxAndroidSetupSingleton
    {
        static readonly object Lock = new object();
        static MvxAndroidSetupSingleton _instance;
        static Type _setupType;
        bool _initialized;

        MvxAndroidSetupSingleton(MvxAndroidSetup setup) { Setup = setup; }

        internal MvxAndroidSetup Setup { get; }

        internal static void RegisterSetupType(Type setupType)
        {
            lock (Lock) _setupType ??= setupType;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (Lock)
            {
                if (_instance != null) return _instance;
                var type = _setupType ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .FirstOrDefault(t => typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                    ?? throw new MvvmCross.Exceptions.MvxException("No MvxAndroidSetup found");
                var setup = (MvxAndroidSetup)Activator.CreateInstance(type);
                setup.PlatformInitialize(applicationContext);
                return _instance = new MvxAndroidSetupSingleton(setup);
            }
        }

        /// <summary>
        /// Runs the setup once (on the calling thread); later calls return at once.
        /// </summary>
        public void EnsureInitialized()
        {
            lock (Lock)
            {
                if (_initialized) return;
                _initialized = true;
                Setup.Initialize();
            }
        }
    }
}

namespace MvvmCross.Forms.Platforms.Android.Core
{
    /// <summary>
    /// The Android setup of a Forms app: it makes the Forms application (once) and a view presenter
    /// that shows view models as Forms pages.
    /// </summary>
    public abstract class MvxFormsAndroidSetup : MvxAndroidSetup
    {
        Xamarin.Forms.Application _formsApplication;

        public virtual Xamarin.Forms.Application FormsApplication => _formsApplication ??= CreateFormsApplication();

        protected abstract Xamarin.Forms.Application CreateFormsApplication();

        protected virtual IMvxFormsPagePresenter CreateFormsPagePresenter(IMvxFormsViewPresenter viewPresenter)
        {
            var pagePresenter = new MvxFormsPagePresenter(viewPresenter);
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsPagePresenter>(pagePresenter);
            return pagePresenter;
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new FormsViewPresenter(GetViewAssemblies(), this);
            Mvx.IoCProvider.RegisterSingleton<IMvxFormsViewPresenter>(presenter);
            presenter.FormsPagePresenter = CreateFormsPagePresenter(presenter);
            return presenter;
        }

        /// <summary>
        /// Hands every request to the Forms page presenter.
        /// </summary>
        sealed class FormsViewPresenter : MvxAndroidViewPresenter, IMvxFormsViewPresenter
        {
            readonly MvxFormsAndroidSetup _setup;
            Xamarin.Forms.Application _application;

            internal FormsViewPresenter(IEnumerable<Assembly> assemblies, MvxFormsAndroidSetup setup) : base(assemblies) { _setup = setup; }

            public Xamarin.Forms.Application FormsApplication
            {
                get => _application ??= _setup.FormsApplication;
                set => _application = value;
            }

            public IMvxFormsPagePresenter FormsPagePresenter { get; set; }

            public override Task<bool> Show(MvxViewModelRequest request) => FormsPagePresenter.Show(request);

            public override Task<bool> ChangePresentation(MvxPresentationHint hint) => FormsPagePresenter.ChangePresentation(hint);

            public override Task<bool> Close(IMvxViewModel viewModel) => FormsPagePresenter.Close(viewModel);

            public bool ShowPlatformHost(Type hostViewModel = null) => true;

            public bool ClosePlatformViews()
            {
                CloseFragments();
                return true;
            }
        }
    }

    public abstract class MvxFormsAndroidSetup<TApplication, TFormsApplication> : MvxFormsAndroidSetup
        where TApplication : class, IMvxApplication, new() where TFormsApplication : Xamarin.Forms.Application, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();

        protected override Xamarin.Forms.Application CreateFormsApplication() => new TFormsApplication();

        public override IEnumerable<Assembly> GetViewAssemblies() => base.GetViewAssemblies().Union(new[] { typeof(TFormsApplication).Assembly });
    }
}

namespace MvvmCross.Forms.Platforms.Android.Views
{
    using MvvmCross.Forms.Platforms.Android.Core;

    /// <summary>
    /// The activity hosting the Forms application: it makes sure setup has run, then loads the
    /// setup's Forms application.
    /// </summary>
    public class MvxFormsAppCompatActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected virtual Assembly GetResourceAssembly() => GetType().Assembly;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ResourceAssembly = GetResourceAssembly();
            var singleton = MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext);
            singleton.EnsureInitialized();
            LoadApplication(((MvxFormsAndroidSetup)singleton.Setup).FormsApplication);
        }
    }

    public class MvxFormsAppCompatActivity<TMvxAndroidSetup, TApplication, TFormsApplication> : MvxFormsAppCompatActivity
        where TMvxAndroidSetup : MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
        public MvxFormsAppCompatActivity()
        {
            MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup));
        }
    }

    public class MvxFormsSplashScreenActivity<TMvxAndroidSetup, TApplication, TFormsApplication> : MvxSplashScreenActivity<TMvxAndroidSetup, TApplication>
        where TMvxAndroidSetup : MvxFormsAndroidSetup<TApplication, TFormsApplication>, new()
        where TApplication : class, IMvxApplication, new()
        where TFormsApplication : Xamarin.Forms.Application, new()
    {
    }
}
