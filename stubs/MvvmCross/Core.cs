// Stand-in for the MvvmCross core plumbing: the setup sequence (MvvmCross.Core), MvxException
// (MvvmCross.Exceptions) and the namespaces 002/003 only import. Written from the calls in
// 002_quadaRaCore and 003_quadaRaDroid; the platform setup (Android) derives from MvxSetup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}

namespace MvvmCross.Base
{
    // Kept only so that 002's `using MvvmCross.Base;` resolves; DisposeIfDisposable, which those files
    // call, is 002's own (quadaRa.Core.Utils).
    internal static class NamespacePlaceholder
    {
    }
}

namespace MvvmCross.WeakSubscription
{
    // Kept only so that 002's `using MvvmCross.WeakSubscription;` resolves; nothing of it is called.
    internal static class NamespacePlaceholder
    {
    }
}

namespace MvvmCross.Plugin.ResourceLoader
{
    // Kept only so that 003's `using MvvmCross.Plugin.ResourceLoader;` resolves; nothing of it is called.
    internal static class NamespacePlaceholder
    {
    }
}

namespace MvvmCross.Core
{
    /// <summary>
    /// The start-up sequence a platform setup derives from.
    /// InitializePrimary: default services (log provider, messenger, view-model type finder, loader,
    /// navigation), then InitializeFirstChance, where the platform registers its own (a later
    /// registration replaces a default).
    /// InitializeSecondary: InitializeViewsContainer, InitializeViewPresenter, CreateApp and its
    /// Initialize (registered as IMvxApplication), InitializeViewLookup(InitializeLookupDictionary()),
    /// then the app's view-model locator (made once the default views are in the container, as on
    /// first use), then InitializeLastChance.
    /// The app start (IMvxAppStart) is left to the platform, which resolves and starts it.
    /// </summary>
    public abstract class MvxSetup
    {
        public bool IsInitialized { get; private set; }

        public IMvxApplication App { get; private set; }

        /// <summary>Runs both halves once; later calls do nothing.</summary>
        public virtual void Initialize()
        {
            if (IsInitialized)
                return;
            IsInitialized = true;
            InitializePrimary();
            InitializeSecondary();
        }

        public virtual void InitializePrimary()
        {
            RegisterDefaultServices();
            InitializeFirstChance();
        }

        public virtual void InitializeSecondary()
        {
            InitializeViewsContainer();
            InitializeViewPresenter();

            App = CreateApp();
            Mvx.IoCProvider.RegisterSingleton(App);
            App.Initialize();

            InitializeViewLookup(InitializeLookupDictionary());

            var locator = App.FindViewModelLocator(null);
            if (!Mvx.IoCProvider.CanResolve<IMvxViewModelLocator>())
                Mvx.IoCProvider.RegisterSingleton(locator);
            InitializeLastChance();
        }

        protected virtual void RegisterDefaultServices()
        {
            var ioc = Mvx.IoCProvider;
            ioc.LazyConstructAndRegisterSingleton<IMvxLogProvider, MvxLogProvider>();
            ioc.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            ioc.LazyConstructAndRegisterSingleton<IMvxViewModelTypeFinder, MvxViewModelViewTypeFinder>();
            ioc.LazyConstructAndRegisterSingleton<IMvxViewModelLoader, MvxViewModelLoader>();
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        protected abstract IMvxApplication CreateApp();

        /// <summary>Registers a plain MvxViewsContainer unless one is registered; platforms build their own here.</summary>
        protected virtual IMvxViewsContainer InitializeViewsContainer()
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxViewsContainer container))
                return container;
            container = new MvxViewsContainer();
            Mvx.IoCProvider.RegisterSingleton(container);
            return container;
        }

        /// <summary>Platforms build and register their IMvxViewPresenter here.</summary>
        protected virtual IMvxViewPresenter InitializeViewPresenter()
        {
            return Mvx.IoCProvider.TryResolve(out IMvxViewPresenter presenter) ? presenter : null;
        }

        /// <summary>The assemblies searched for pages: the setup's own and the app's.</summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            var assemblies = new List<Assembly> { GetType().Assembly };
            if (App != null && !assemblies.Contains(App.GetType().Assembly))
                assemblies.Add(App.GetType().Assembly);
            return assemblies;
        }

        /// <summary>View-model type to view type, for every view the type finder pairs with a view model.</summary>
        protected virtual IDictionary<Type, Type> InitializeLookupDictionary()
        {
            var finder = Mvx.IoCProvider.Resolve<IMvxViewModelTypeFinder>();
            var lookup = new Dictionary<Type, Type>();
            foreach (var viewType in GetViewAssemblies().SelectMany(MvxViewModelViewTypeFinder.SafeTypes))
            {
                var viewModelType = finder.FindTypeOrNull(viewType);
                if (viewModelType != null && !lookup.ContainsKey(viewModelType))
                    lookup.Add(viewModelType, viewType);
            }
            return lookup;
        }

        protected virtual IMvxViewsContainer InitializeViewLookup(IDictionary<Type, Type> viewModelViewLookup)
        {
            var container = Mvx.IoCProvider.Resolve<IMvxViewsContainer>();
            container.AddAll(viewModelViewLookup);
            return container;
        }
    }
}
