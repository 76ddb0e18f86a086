// Stand-in for MvvmCross.ViewModels: property-change notification, the view-model interfaces and
// base classes with their life cycle, the application (MvxApplication, IMvxAppStart), the view-model
// locator, loader and type finder, requests, bundles and presentation hints. Written from the calls
// in 002_quadaRaCore and 003_quadaRaDroid.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Forms.Views;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MvvmCross.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        Task RaisePropertyChanged(string propertyName);
        Task RaisePropertyChanged<T>(Expression<Func<T>> property);
        void RaiseAllPropertiesChanged();
    }

    /// <summary>Raises PropertyChanged on the calling thread; the returned tasks are already complete.</summary>
    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = (property.Body as MemberExpression)
                         ?? ((property.Body as UnaryExpression)?.Operand as MemberExpression);
            if (member == null)
                throw new ArgumentException("The expression must name a property, as in () => Property.", nameof(property));
            return RaisePropertyChanged(member.Member.Name);
        }

        public Task RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        /// <summary>An empty property name tells bindings that every property changed.</summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>Stores the value and raises PropertyChanged, unless it equals the stored one.</summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// Life cycle: built through the container, Prepare(), Prepare(parameter) for
    /// IMvxViewModel&lt;TParameter&gt;, Initialize(); then ViewCreated when a page is made for it,
    /// ViewAppearing/ViewAppeared and ViewDisappearing/ViewDisappeared as its page shows and hides.
    /// </summary>
    public interface IMvxViewModel : IMvxNotifyPropertyChanged
    {
        void Prepare();
        Task Initialize();
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    /// <summary>A view model that hands a result back to the one that navigated to it.</summary>
    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        public virtual void ViewCreated()
        {
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }
    }

    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
        {
            LogProvider = logProvider;
            NavigationService = navigationService;
        }

        protected IMvxLogProvider LogProvider { get; }

        protected IMvxNavigationService NavigationService { get; }
    }

    /// <summary>The view model of a view that has none of its own.</summary>
    public sealed class MvxNullViewModel : MvxViewModel
    {
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        /// <summary>Copies the given entries.</summary>
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; }
    }

    /// <summary>A request to show a view model; PresentationValues carry the presentation bundle's entries.</summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data;
            PresentationValues = presentationBundle?.Data;
        }

        public Type ViewModelType { get; set; }

        public IDictionary<string, string> ParameterValues { get; set; }

        public IDictionary<string, string> PresentationValues { get; set; }

        public static MvxViewModelRequest GetDefaultRequest(Type viewModelType) => new MvxViewModelRequest(viewModelType);
    }

    /// <summary>A request that carries the view model already built (the navigation service sends these).</summary>
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance, IMvxBundle presentationBundle = null)
            : base(viewModelInstance.GetType(), null, presentationBundle)
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; }
    }

    public class MvxPresentationHint
    {
        public MvxPresentationHint() : this((IDictionary<string, string>)null)
        {
        }

        public MvxPresentationHint(IDictionary<string, string> hints)
        {
            Body = new MvxBundle(hints);
        }

        public MvxBundle Body { get; }
    }

    public interface IMvxViewModelLocator
    {
        /// <summary>Builds the view model through the container, then runs Prepare() and starts Initialize().</summary>
        IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState);
    }

    public class MvxDefaultViewModelLocator : IMvxViewModelLocator
    {
        public virtual IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Prepare();
            var initialization = viewModel.Initialize();
            // Nobody awaits this, so a failure is written to the log instead of being lost.
            initialization?.ContinueWith(
                t => MvxLogProvider.LogFor(viewModelType).Log(MvxLogLevel.Error,
                    () => $"{viewModelType.Name}.Initialize failed", t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
            return viewModel;
        }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, object navigationArgs = null);
    }

    /// <summary>Loads through the registered IMvxViewModelLocator, else the application's.</summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, object navigationArgs = null)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest)
                return instanceRequest.ViewModelInstance;

            if (!Mvx.IoCProvider.TryResolve(out IMvxViewModelLocator locator))
                locator = Mvx.IoCProvider.TryResolve(out IMvxApplication application)
                    ? application.FindViewModelLocator(request)
                    : new MvxDefaultViewModelLocator();

            var parameters = request.ParameterValues == null ? null : new MvxBundle(request.ParameterValues);
            return locator.Load(request.ViewModelType, parameters, savedState);
        }
    }

    public interface IMvxViewModelTypeFinder
    {
        /// <summary>The view-model type of a view type, or null when the type is no view with a view model.</summary>
        Type FindTypeOrNull(Type candidateType);
    }

    /// <summary>
    /// Pairs a concrete view (IMvxView) with the view model it declares through MvxContentPage&lt;TViewModel&gt;
    /// or MvxContentView&lt;TViewModel&gt;, else with the view model named like it (XxxPage or XxxView to
    /// XxxViewModel) in the view's assembly.
    /// </summary>
    public class MvxViewModelViewTypeFinder : IMvxViewModelTypeFinder
    {
        public Type FindTypeOrNull(Type candidateType)
        {
            if (candidateType == null || !candidateType.IsClass || candidateType.IsAbstract
                || candidateType.ContainsGenericParameters || !typeof(IMvxView).IsAssignableFrom(candidateType))
                return null;

            for (var type = candidateType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(MvxContentPage<>)
                                           || type.GetGenericTypeDefinition() == typeof(MvxContentView<>)))
                {
                    var viewModelType = type.GetGenericArguments()[0];
                    if (viewModelType.IsClass && !viewModelType.IsAbstract)
                        return viewModelType;
                }
            }

            foreach (var suffix in new[] { "Page", "View" })
            {
                if (!candidateType.Name.EndsWith(suffix))
                    continue;
                var name = candidateType.Name.Substring(0, candidateType.Name.Length - suffix.Length) + "ViewModel";
                var match = SafeTypes(candidateType.Assembly)
                    .FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(IMvxViewModel).IsAssignableFrom(t));
                if (match != null)
                    return match;
            }
            return null;
        }

        /// <summary>The assembly's types, leaving out those that fail to load.</summary>
        internal static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public interface IMvxApplication
    {
        void Initialize();

        /// <summary>The application's locator, made by CreateDefaultViewModelLocator on first use.</summary>
        IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request);
    }

    public abstract class MvxApplication : IMvxApplication
    {
        private IMvxViewModelLocator _defaultLocator;

        public virtual void Initialize()
        {
        }

        public IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request)
        {
            return _defaultLocator ??= CreateDefaultViewModelLocator();
        }

        protected virtual IMvxViewModelLocator CreateDefaultViewModelLocator()
        {
            return new MvxDefaultViewModelLocator();
        }

        /// <summary>Registers TMvxAppStart, built through the container on first resolve, as IMvxAppStart.</summary>
        protected void RegisterCustomAppStart<TMvxAppStart>() where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
        }
    }

    /// <summary>Shows the first view model; the platform resolves it after setup and starts it.</summary>
    public interface IMvxAppStart
    {
        void Start(object hint = null);
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
        void ResetStart();
    }
}
