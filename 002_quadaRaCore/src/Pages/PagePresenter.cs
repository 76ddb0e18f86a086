using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Forms.Presenters;
using MvvmCross.ViewModels;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Forms.Views;
using MvvmCross.Presenters.Hints;
using MvvmCross.Views;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Pages;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels;
using Xamarin.Forms;

namespace quadaRa.Core.Pages
{
    /// <summary>
    /// Presents MvvmCross pages in a Xamarin.Forms navigation stack. Presentation hints are queued
    /// and run one by one as async jobs. Show, Close and every hint handler take the same _mutex,
    /// so their navigation stack edits do not interleave.
    /// </summary>
    public class PagePresenter : MvxFormsPagePresenter, IDisposer
    {
        /// <summary>
        /// Resolved lazily through OrientationService on first use, so building the presenter does
        /// not require the service to be registered yet.
        /// </summary>
        private IOrientationDetectionService _orientationService;
        private ILogger _logger;

        /// <summary>
        /// Only the presence of this key in a request's PresentationValues matters to Show; its
        /// value is never read.
        /// </summary>
        public const string ReplacePageFlag = "ReplacePage";
        /// <summary>
        /// Key put into an orientation hint's Body.Data after a close; the orientation handler
        /// skips replacing any page when it is present.
        /// </summary>
        public const string AfterCloseFlag = "AfterClose";

        private IOrientationDetectionService OrientationService =>
            _orientationService ?? (_orientationService = Mvx.IoCProvider.Resolve<IOrientationDetectionService>());

        private ILogger Logger => _logger ?? (_logger = Mvx.IoCProvider.Resolve<ILogger>());


        /// <summary>
        /// Queue of deferred presentation jobs. ChangePresentation pushes closures here, and the
        /// subscription built in the constructor runs them.
        /// </summary>
        private readonly Subject<Func<Task>> _presentationChanges = new Subject<Func<Task>>();

        public PagePresenter(IMvxFormsViewPresenter parent) : base(parent)
        {
            // Observable.FromAsync starts each job only when SelectMany subscribes to it, on
            // Schedulers.Ui. SelectMany merges jobs rather than waiting for the previous one, so
            // the _mutex inside each handler is what keeps stack changes apart. The subscription
            // is handed to DependsOn together with this IDisposer.
            _presentationChanges
                .Schedule(CreateOn.NewThread, NextOn.UI)
                .SelectMany(f => Observable.FromAsync(f, Schedulers.Ui))
                .Subscribe()
                .DependsOn(this);
        }

        ~PagePresenter()
        {
            // The finalizer runs the same Dispose as explicit disposal, releasing the subscription
            // holders and the subject.
            Dispose();
        }

        public override Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            // The hint is wrapped in a closure and queued instead of handled inline, so all the
            // real work happens later through the subscription set up in the constructor.
            _presentationChanges.OnNext(async () =>
            {
                try
                {
                    Logger.Log($"ChangePresentation {hint.GetType()}", LogLevel.Debug, category: LogCategory.Presenter);
                    // Hint types not matched here are only passed to base.ChangePresentation
                    // below.
                    switch (hint)
                    {
                        case MvxClosePresentationHint closeHint:
                            await HandleMvxClosePresentationHint(Navigation, closeHint);
                            break;
                        case CoreApp.OrientationPresentationChangeHint orientationHint:
                            await HandleOrientationPresentationChangeHintForAllPagesInNavStack(orientationHint,
                                Navigation);
                            break;
                        case CoreApp.ReloadPagePresentationHint reloadHint:
                            await HandleReloadPagePresentationHint(Navigation, reloadHint);
                            break;
                        case CoreApp.ClearBackstackPresentationHint clearHint:
                            // This handler's task is not awaited, so base.ChangePresentation can
                            // run before the backstack is cleared; the handler still waits on
                            // _mutex before touching the stack.
                            HandleClearBackstackPresentationHint(Navigation, clearHint);
                            break;
                    }

                    // Runs for every hint after the custom handling, including hint types the
                    // switch does not match.
                    await base.ChangePresentation(hint);
                }
                catch (Exception e)
                {
                    // Any failure is logged and swallowed, because the caller has already been
                    // given a result and nothing awaits this closure.
                    Logger.LogException(e, category: LogCategory.Presenter, logLevel: LogLevel.Warning);
                }
            });

            // Reports success right away, before the queued change has run. The caller never sees
            // whether the change worked.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Null when no NavigationPage is found. Handlers that dereference it then throw, and the
        /// catch in ChangePresentation logs the error.
        /// </summary>
        protected virtual INavigation Navigation => GetPageOfType<NavigationPage>()?.Navigation;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Used as an async, non-reentrant lock with one slot. Code holding it must not call
        /// another method here that also waits on it, or it will wait forever.
        /// </summary>
        private SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);

        public override async Task<bool> Show(MvxViewModelRequest request)
        {
            try
            {
                await _mutex.WaitAsync();
                // The top page is captured before base.Show pushes the new page, so it refers to
                // the page being replaced. For example, with stack [A, B], showing C with
                // ReplacePage gives [A, B, C] and then [A, C].
                var topPage = Navigation?.NavigationStack?.LastOrDefault();
                var result = await base.Show(request);
                if (topPage != null
                    && request.PresentationValues != null
                    && request.PresentationValues.ContainsKey(ReplacePageFlag))
                {
                    // The replaced page is removed, then disposed, and then its view model is
                    // disposed.
                    Navigation.RemovePage(topPage);
                    (topPage as IPageWithMvxViewModel)?.Dispose();
                    (topPage as IPageWithMvxViewModel)?.PageViewModel?.DisposeIfDisposable();
                }

                return result;
            }
            finally
            {
                _mutex.Release();
            }
        }

        private async Task HandleMvxClosePresentationHint(INavigation navigation, MvxClosePresentationHint closeHint)
        {
            try
            {
                await _mutex.WaitAsync();
                // The root page is never popped, so closing with one page on the stack does
                // nothing beyond releasing the lock.
                if (navigation.NavigationStack.Count == 1)
                {
                    return;
                }

                var currentPage = navigation.NavigationStack.LastOrDefault();
                // An MvxContentPage is popped only if it is bound to the view model being closed.
                // If it is bound to another one, nothing is popped, but the orientation refresh
                // below still runs.
                if (currentPage is MvxContentPage currentContentPage)
                {
                    if (currentContentPage.DataContext == closeHint.ViewModelToClose)
                    {
                        await navigation.PopAsync();
                        (currentPage as IDisposable)?.Dispose();
                        (closeHint.ViewModelToClose as IDisposable)?.Dispose();
                    }
                }
                else
                {
                    await navigation.PopAsync();
                }

                // Sent straight to base.ChangePresentation rather than through this class's queue.
                // It carries the current orientation and the AfterCloseFlag entry.
                await base.ChangePresentation(new CoreApp.OrientationPresentationChangeHint(OrientationService.CurrentOrientation){Body = {Data = { { AfterCloseFlag, true.ToString()} } }} /*hack to trigger seamless orientation change*/);
            }
            finally
            {
                _mutex.Release();
            }
        }
        private async Task HandleOrientationPresentationChangeHintForAllPagesInNavStack(CoreApp.OrientationPresentationChangeHint orientationHint, INavigation navigation)
        {
            try
            {
                await _mutex.WaitAsync();
                // Iterates over a copy, because pages are inserted and removed from the live stack
                // inside the loop.
                foreach (var currentPage in navigation.NavigationStack.ToList())
                {
                    if (currentPage is IPageWithMvxViewModel pageWithVm && pageWithVm.PageViewModel != null)
                    {
                        var vm = pageWithVm.PageViewModel;
                        // Looks up the page type registered for the view model's type. A page
                        // already of that type, or any page during an after-close hint, is left in
                        // place.
                        var orientationPageType = Mvx.IoCProvider.Resolve<IMvxViewsContainer>()
                            .GetViewType(vm.GetType());
                        if (orientationPageType == currentPage.GetType() || orientationHint.Body.Data.ContainsKey(AfterCloseFlag))
                        {
                            Logger.Log($"no need to change layout for {OrientationService.CurrentOrientation}",
                                LogLevel.Debug, category: LogCategory.Presenter);
                            continue;
                        }

                        Logger.Log(
                            $"replacing '{currentPage.GetType()}' with '{orientationPageType}' for new orientation: {OrientationService.CurrentOrientation}",
                            LogLevel.Debug, category: LogCategory.Presenter);
                        // Only a public parameterless constructor is found; without one, the page
                        // is logged and kept as it is.
                        var constructor = orientationPageType.GetConstructor(Type.EmptyTypes);
                        if (constructor != null)
                        {
                            try
                            {
                                var replacementPage = (Page) constructor.Invoke(new object[0]);
                                if (replacementPage is IPageWithMvxViewModel replacementMvxPage)
                                {
                                    // The replacement takes over the existing view model instance,
                                    // so view model state survives the layout change.
                                    replacementMvxPage.PageViewModel = vm;
                                }

                                // The top page is replaced by pushing without animation; a lower
                                // page gets an in-place insert. Either way the old page is removed
                                // only after its replacement is already in the stack.
                                if (currentPage == navigation.NavigationStack.LastOrDefault())
                                {
                                    await navigation.PushAsync(replacementPage, false);
                                }
                                else
                                {
                                    navigation.InsertPageBefore(replacementPage, currentPage);
                                }

                                navigation.RemovePage(currentPage);
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, category: LogCategory.Presenter, logLevel: LogLevel.Warning);
                            }

                            // Disposal has its own try, so a failing Dispose is logged at Error
                            // level and the loop goes on to the next page.
                            try
                            {
                                currentPage.DisposeIfDisposable();
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, logLevel: LogLevel.Error);
                            }
                        }
                        else
                        {
                            Logger.Log($"{orientationPageType} does not have a default constructor",
                                LogLevel.Warning, category: LogCategory.Presenter);
                        }
                    }
                    else
                    {
                        Logger.Log($"{currentPage} does not contain a ViewModel", LogLevel.Debug,
                            category: LogCategory.Presenter);
                    }
                }
            }
            finally
            {
                _mutex.Release();
            }
        }
        private async Task HandleReloadPagePresentationHint(INavigation navigation, CoreApp.ReloadPagePresentationHint hint)
        {
            try
            {
                await _mutex.WaitAsync();
                // With no type given, the top page is reloaded. Otherwise the topmost page whose
                // own type or view model type equals PageOrViewModelType is reloaded.
                var pageToReplace = hint.PageOrViewModelType == null
                    ? navigation.NavigationStack.LastOrDefault()
                    : navigation.NavigationStack.LastOrDefault(page =>
                        page.GetType() == hint.PageOrViewModelType
                        || (page is IPageWithMvxViewModel pageWithVm && pageWithVm.PageViewModel != null && pageWithVm.PageViewModel.GetType() == hint.PageOrViewModelType));
                if (pageToReplace != null)
                {
                    Logger.Log($"reloading page '{pageToReplace.GetType()}'", LogLevel.Debug,
                        category: LogCategory.Presenter);
                    // The replacement has the same type as the page being reloaded, so the cast to
                    // IPageWithMvxViewModel below succeeds whenever the old page implements it.
                    var constructor = pageToReplace.GetType().GetConstructor(Type.EmptyTypes);
                    if (constructor != null)
                    {
                        // This runs outside the inner try, so a throwing constructor leaves this
                        // method. The error is then logged by the catch in ChangePresentation.
                        var replacementPage = (Page) constructor.Invoke(new object[0]);
                        try
                        {
                            if (pageToReplace is IPageWithMvxViewModel pageWithMvxViewModel)
                            {
                                var vm = pageWithMvxViewModel.PageViewModel;
                                ((IPageWithMvxViewModel) replacementPage).PageViewModel = vm;
                            }

                            if (pageToReplace == navigation.NavigationStack.LastOrDefault())
                            {
                                await navigation.PushAsync(replacementPage, false);
                            }
                            else
                            {
                                navigation.InsertPageBefore(replacementPage, pageToReplace);
                            }

                            // The old page is removed only after the new one sits in its slot, so
                            // the stack never briefly loses that position.
                            navigation.RemovePage(pageToReplace);
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(e, category: LogCategory.Presenter, logLevel: LogLevel.Warning);
                        }

                        try
                        {
                            pageToReplace.DisposeIfDisposable();
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(e, logLevel: LogLevel.Error);
                        }

                    }
                    else
                    {
                        Logger.Log($"{pageToReplace.GetType()} does not have a default constructor",
                            LogLevel.Warning, category: LogCategory.Presenter);
                    }
                }
                else
                {
                    Logger.Log($"no page to replace", LogLevel.Debug, category: LogCategory.Presenter);
                }
            }
            finally
            {
                _mutex.Release();
            }
        }
        private async Task HandleClearBackstackPresentationHint(INavigation navigation, CoreApp.ClearBackstackPresentationHint clearHint)
        {
            try
            {
                await _mutex.WaitAsync();
                var navigationStackCount = navigation.NavigationStack.Count;
                if (navigationStackCount > 1)
                {
                    Mvx.IoCProvider.Resolve<ILogger>().Log($"clearing {navigationStackCount-1} Pages from navigation stack", LogLevel.Debug, category: LogCategory.Presenter);
                    // Pages are walked from the top down. The captured top page is skipped, so the
                    // current page always stays visible.
                    var pagesToKill = navigation.NavigationStack.ToArray().Reverse().ToList();
                    var topPage = navigation.NavigationStack.LastOrDefault();
                    foreach (var page in pagesToKill)
                    {
                        // Stops once only one page is left. For example, [A, B, C] with no match
                        // becomes [A, C] and then [C].
                        if (navigation.NavigationStack.Count <= 1)
                        {
                            break;
                        }
                        
                        // The first page from the top whose view model type equals
                        // ClearUntilViewModel ends the walk, so it and every page below it stay.
                        // For example, [A, B, C, D] with B's view model type becomes [A, B, D].
                        if (page is IPageWithMvxViewModel pageWithMvxModel && pageWithMvxModel.PageViewModel != null && pageWithMvxModel.PageViewModel.GetType() == clearHint.ClearUntilViewModel)
                        {
                            break;
                        }
                        if (page != topPage)
                        {
                            navigation.RemovePage(page);
                            // The binding context's view model is disposed and then detached
                            // before the page itself is disposed.
                            if (page.BindingContext is BaseViewModel bvm)
                            {
                                bvm.Dispose();
                            }
                            page.BindingContext = null;
                            try
                            {
                                page.DisposeIfDisposable();
                            }
                            catch (Exception e)
                            {
                                Mvx.IoCProvider.Resolve<ILogger>().LogException(e, logLevel:LogLevel.Error);
                            }
                        }
                    }
                }
                else
                {
                    Mvx.IoCProvider.Resolve<ILogger>().Log($"not clearing navigation stack (there is only none/one page -> {navigation.NavigationStack.LastOrDefault()})", LogLevel.Debug, category: LogCategory.Presenter);
                }
            }
            finally
            {
                _mutex.Release();
            }
        }

        public override async Task<bool> Close(IMvxViewModel viewModel)
        {
            try
            {
                await _mutex.WaitAsync();
                try
                {
                    // The view model is disposed only after base.Close succeeds. On failure the
                    // error is logged and rethrown to the caller, while the finally still releases
                    // the lock.
                    await base.Close(viewModel);
                    (viewModel as IDisposable)?.Dispose();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "Close", logLevel: LogLevel.Error, category: LogCategory.Presenter);
                    throw;
                }
            }
            finally
            {
                _mutex.Release();
            }
        }

        public void Dispose()
        {
            // Disposes the collected disposables first, then the queue subject, so no further
            // queued presentation jobs are delivered.
            _disposables.Dispose();
            _presentationChanges.Dispose();
        }

        /// <summary>
        /// Reflects only the disposable collection, not the subject's state.
        /// </summary>
        public bool IsDisposed => _disposables.IsDisposed;

        public void DisposeMeToo(IDisposable disposable)
        {
            // Collects disposables that are disposed together with this presenter in Dispose.
            _disposables.Add(disposable);
        }
    }
}
