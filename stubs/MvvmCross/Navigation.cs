// Stand-in for MvvmCross.Navigation, MvvmCross.Presenters(.Hints) and MvvmCross.Views: the navigation
// service that builds view models and hands them to the presenter, the presenter interface and base,
// and the views container. Written from the calls in 002_quadaRaCore and 003_quadaRaDroid.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using Xamarin.Forms;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter>;

        /// <summary>Completes with the result the view model passes to Close&lt;TResult&gt;, or default when it closes without one.</summary>
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null);

        Task<bool> Close(IMvxViewModel viewModel);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);

        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>
    /// Builds the view model through the container, runs Prepare(), Prepare(parameter) and awaits
    /// Initialize(), then hands an MvxViewModelInstanceRequest (PresentationValues = the presentation
    /// bundle's entries) to the presenter. The presenter is the registered IMvxFormsPagePresenter, else
    /// the FormsPagePresenter of the registered IMvxFormsViewPresenter, else the registered
    /// IMvxViewPresenter. The presenter runs on the main thread, as MvvmCross's view dispatcher runs it.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        protected virtual IMvxViewPresenter Presenter
        {
            get
            {
                var ioc = Mvx.IoCProvider;
                if (ioc.TryResolve(out IMvxFormsPagePresenter pagePresenter))
                    return pagePresenter;
                if (ioc.TryResolve(out IMvxFormsViewPresenter formsViewPresenter) && formsViewPresenter.FormsPagePresenter != null)
                    return formsViewPresenter.FormsPagePresenter;
                if (ioc.TryResolve(out IMvxViewPresenter presenter))
                    return presenter;
                throw new InvalidOperationException("No presenter is registered (IMvxFormsPagePresenter, IMvxFormsViewPresenter or IMvxViewPresenter).");
            }
        }

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null) where TViewModel : IMvxViewModel
        {
            return Show(Create(typeof(TViewModel)), presentationBundle, _ => Task.CompletedTask);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)Create(typeof(TViewModel));
            return Show(viewModel, presentationBundle, vm =>
            {
                ((IMvxViewModel<TParameter>)vm).Prepare(param);
                return Task.CompletedTask;
            });
        }

        public async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = (TViewModel)Create(typeof(TViewModel));
            var closing = ExpectResult(viewModel);
            await Show(viewModel, presentationBundle, vm =>
            {
                ((IMvxViewModel<TParameter>)vm).Prepare(param);
                return Task.CompletedTask;
            });
            return await WaitForResult<TResult>(closing);
        }

        public async Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null)
        {
            var viewModel = Create(viewModelType);
            var closing = viewModel is IMvxViewModelResult<TResult> withResult ? ExpectResult(withResult) : null;
            await Show(viewModel, presentationBundle, _ => Task.CompletedTask);
            return closing == null ? default : await WaitForResult<TResult>(closing);
        }

        /// <summary>Closing is a presentation change: the presenter handles it in turn with the other hints.</summary>
        public Task<bool> Close(IMvxViewModel viewModel)
        {
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        /// <summary>The result is handed over before the view closes, because closing may dispose the view model.</summary>
        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return Close(viewModel);
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            return Device.InvokeOnMainThreadAsync(() => Presenter.ChangePresentation(hint));
        }

        protected virtual IMvxViewModel Create(Type viewModelType)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Prepare();
            return viewModel;
        }

        private async Task<bool> Show(IMvxViewModel viewModel, IMvxBundle presentationBundle, Func<IMvxViewModel, Task> prepare)
        {
            await prepare(viewModel);
            await viewModel.Initialize();
            return await Device.InvokeOnMainThreadAsync(() => Presenter.Show(new MvxViewModelInstanceRequest(viewModel, presentationBundle)));
        }

        private static Task<object> ExpectResult<TResult>(IMvxViewModelResult<TResult> viewModel)
        {
            // Continuations run apart from Close, so the caller goes on after the view model has closed.
            viewModel.CloseCompletionSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            return viewModel.CloseCompletionSource.Task;
        }

        private static async Task<TResult> WaitForResult<TResult>(Task<object> closing)
        {
            try
            {
                var result = await closing;
                return result is TResult typed ? typed : default;
            }
            catch (OperationCanceledException)
            {
                // Closed (or disposed) without a result.
                return default;
            }
        }
    }
}

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    /// <summary>Base of the presenters: Show, Close and ChangePresentation to override, and RegisterAttributeTypes.</summary>
    public abstract class MvxAttributeViewPresenter : IMvxViewPresenter
    {
        public abstract Task<bool> Show(MvxViewModelRequest request);

        public abstract Task<bool> Close(IMvxViewModel viewModel);

        /// <summary>The base knows no hint of its own: a hint that reaches it is not handled.</summary>
        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            return Task.FromResult(false);
        }

        /// <summary>Hook for presenters that map presentation attributes to actions; none here.</summary>
        public virtual void RegisterAttributeTypes()
        {
        }
    }
}

namespace MvvmCross.Presenters.Hints
{
    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }
}

namespace MvvmCross.Views
{
    /// <summary>A view bound to a view model through its DataContext.</summary>
    public interface IMvxView
    {
        object DataContext { get; set; }
    }

    public interface IMvxViewFinder
    {
        /// <summary>The view type for the view-model type, or null.</summary>
        Type GetViewType(Type viewModelType);
    }

    public interface IMvxViewsContainer : IMvxViewFinder
    {
        void Add(Type viewModelType, Type viewType);
        void AddAll(IDictionary<Type, Type> viewModelViewLookup);
    }

    /// <summary>View-model type to view type; a later Add for the same view model replaces the view.</summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _bindingMap = new Dictionary<Type, Type>();

        public virtual void Add(Type viewModelType, Type viewType)
        {
            lock (_bindingMap)
                _bindingMap[viewModelType] = viewType;
        }

        public virtual void AddAll(IDictionary<Type, Type> viewModelViewLookup)
        {
            foreach (var pair in viewModelViewLookup)
                Add(pair.Key, pair.Value);
        }

        public virtual Type GetViewType(Type viewModelType)
        {
            lock (_bindingMap)
                return viewModelType != null && _bindingMap.TryGetValue(viewModelType, out var viewType) ? viewType : null;
        }
    }
}
