/*
 * Adds page navigation on top of BaseViewModel: a back command gated by CanGoBack, an About
 * command, an optional toolbar action and a demo-mode flag. Every Navigate overload goes through
 * WrapNavigation, which uses the shared _canNavigate flag to drop a navigation requested while
 * another one is still in flight. The flag is cleared when a navigation starts. It is set again by
 * a one-second timer, by a failed navigation, or when the view disappears. Subclasses set
 * CanGoBack and the action properties, and the subscriptions made here are bound to
 * ViewModelLifeTime.
 */
namespace quadaRa.Core.ViewModels
{
    #region

    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using MvvmCross.ViewModels;
    using Common;
    using MvvmCross;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using Models.Logger;
    using Services.Api;
    using Utils;

    #endregion

    public abstract class BaseNavigationViewModel : BaseViewModel, IBaseNavigationViewModel
    {
        private string _title;
        /// <summary>
        /// Guard shared by every WrapNavigation call; true means a new navigation may start.
        /// </summary>
        protected bool _canNavigate = true;

        protected BaseNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
            CanGoBack = new ReactiveProperty<bool>(this, nameof(CanGoBack));
            // Closes this view model through the navigation service, and can execute only while
            // CanGoBack is true.
            GoBackCommand = new ReactiveAsyncCommand(() => NavigationService.Close(this), () => CanGoBack);
            // Raising CanExecuteChanged on every CanGoBack change keeps the enabled state of bound
            // controls in step with the property.
            CanGoBack
                            .Subscribe(_ => GoBackCommand.RaiseCanExecuteChanged())
                            .DependsOn(ViewModelLifeTime);

            // HasAction, ActionText, ActionIcon and ActionCommand are left for subclasses to fill
            // in; nothing here executes ActionCommand.
            HasAction = new ReactiveProperty<bool>(this, nameof(HasAction));
            ActionText = new ReactiveProperty<string>(this, nameof(ActionText), string.Empty);
            ActionIcon = new ReactiveProperty<string>(this, nameof(ActionIcon), string.Empty);
            ActionCommand = new ReactiveCommand();

            // Defaults to true, so the About command is available unless a subclass turns it off.
            CanNavigateAbout = new ReactiveProperty<bool>(this, nameof(CanNavigateAbout), true);
            ShowAboutCommand = new ReactiveAsyncCommand(() => Navigate<AboutViewModel>(),
                                                        () => CanNavigateAbout);
            IsDemoModeActive = new ReactiveProperty<bool>(this, nameof(IsDemoModeActive));
        }

        public override async Task Initialize()
        {
            // After base initialization, the first active account decides IsDemoModeActive. A null
            // or empty account list is filtered out, so the flag keeps its previous value instead
            // of falling back to false.
            await base.Initialize();

            // a single account should be selected if demo mode is active - otherwise don't show the notice
            Mvx.IoCProvider.Resolve<IGalreRo>().ActiveAccounts
                .Select(accs => accs?.FirstOrDefault())
                .WhereNotNull()
                .Schedule(CreateOn.TaskPool)
                .Subscribe(acc => IsDemoModeActive.Value = acc?.IsDemoAccount ?? false)
                .DependsOn(ViewModelLifeTime);
        }

        public ReactiveProperty<bool> CanGoBack { get; protected set; }

        public ReactiveProperty<bool> CanNavigateAbout { get; }

        public ReactiveAsyncCommand GoBackCommand { get; protected set; }

        public ReactiveAsyncCommand ShowAboutCommand { get; protected set; }

        public ReactiveProperty<bool> HasAction { get; }
        public ReactiveProperty<string> ActionText { get; }
        public ReactiveCommand ActionCommand { get; }
        public ReactiveProperty<string> ActionIcon { get; }
        public ReactiveProperty<bool> IsDemoModeActive { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        #region Navigation

        /// <summary>
        /// Returns true once the navigation task finishes, or false when WrapNavigation skips it;
        /// force bypasses the in-flight check.
        /// </summary>
        protected async Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, bool force = false) where TViewModel : IMvxViewModel
        {
            return await WrapNavigation(() => NavigationService.Navigate<TViewModel>(presentationBundle), force);
        }

        protected async Task<bool> Navigate<TViewModel, TParameter>(TParameter parameter, IMvxBundle presentationBundle = null, bool force = false) where TViewModel : IMvxViewModel<TParameter>
        {
            return await WrapNavigation(() => NavigationService.Navigate<TViewModel, TParameter>(parameter, presentationBundle), force);
        }

        /// <summary>
        /// Returns the target view model's result, or default(TResult) when the navigation is
        /// skipped.
        /// </summary>
        protected async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter parameter, IMvxBundle presentationBundle = null, bool force = false)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            return await WrapNavigation(() => NavigationService.Navigate<TViewModel, TParameter, TResult>(parameter, presentationBundle), force);
        }

        protected async Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null, bool force = false)
        {
            return await WrapNavigation(() => NavigationService.Navigate<TResult>(viewModelType, presentationBundle), force);
        }

        /// <summary>
        /// Adapts a task without a result to the generic overload by returning true once the task
        /// completes.
        /// </summary>
        protected async Task<bool> WrapNavigation(Func<Task> navTask, bool force)
        {
            return await WrapNavigation(async () =>
            {
                await navTask();
                return true;
            }, force);
        }

        protected async Task<TResult> WrapNavigation<TResult>(Func<Task<TResult>> navTask, bool force)
        {
            // A skipped request returns default: false for the bool overloads and null for
            // reference results.
            if (!force && !_canNavigate)
            {
                return default(TResult);
            }

            // A successful return does not set the flag back. Navigation is re-enabled only by the
            // timer, a failure or ViewDisappeared. Example: a second tap 300 ms after the first
            // returns default, while a tap after 1.2 s proceeds.
            _canNavigate = false;
            try
            {
                var waitDuration = TimeSpan.FromSeconds(1);
                // After one second the completion handler sets the flag to true whether or not the
                // Where passes; the warning is logged only if the flag was still false.
                Observable.Timer(waitDuration, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                    .Where(_ => !_canNavigate)
                    .LogOnNext($"Navigation took longer than {waitDuration}. Resetting {nameof(_canNavigate)} flag", LogLevel.Warning, LogCategory.Other)
                    .Subscribe(_ => { }, err => _canNavigate = true, () => _canNavigate = true)
                    .DependsOn(this, "navigation");    // make sure that this subscription can only run once at a time - i.e. restart it every time a new navigation is requested

                return await navTask();
            }
            catch
            {
                // A failed navigation re-enables navigation at once, before the exception reaches
                // the caller.
                _canNavigate = true;
                throw;
            }
        }
        #endregion


        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // Leaving the page re-enables navigation immediately instead of waiting for the
            // one-second timer.
            _canNavigate = true;
        }
    }
}
