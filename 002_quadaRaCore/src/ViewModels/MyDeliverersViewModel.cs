/*
 * Keeps a list of the user's deliverers loaded from the postbox API and sends the user to a
 * deliverer's detail page or to one of two add pages. Loading is driven by one reactive pipeline:
 * the app becoming active or any RefreshCommand execution after the first one the pipeline sees
 * starts a GetDeliverers call. Each result replaces ListItems wholesale. Initialize must run
 * before the commands do anything, because that is where the subscriptions are made. ViewAppeared
 * executes RefreshCommand on every appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Utils;

namespace quadaRa.Core.ViewModels
{
    public class MyDeliverersViewModel : BaseNavigationViewModel
    {
        private readonly IPostBoxApiService _postBoxApiService;
        private readonly ILogger _logger;
        private readonly IApplicationStateService _applicationStateService;

        /// <summary>
        /// True while a GetDeliverers call started by the fetch pipeline is running; bound to the
        /// pull-to-refresh state.
        /// </summary>
        public ReactiveProperty<bool> IsRefreshing { get; private set; }

        /// <summary>
        /// Starts as an empty list and is replaced, not edited, on each successful fetch. Its Count
        /// also decides which add page AddDelivererCommand opens.
        /// </summary>
        public ReactiveProperty<List<Deliverer>> ListItems { get; private set; }

        public ReactiveCommand RefreshCommand { get; } = new ReactiveCommand();

        public ReactiveAsyncCommand<Deliverer> ToDetailPage { get; }

        public ReactiveCommand AddDelivererCommand { get; } = new ReactiveCommand();


        public MyDeliverersViewModel(ILogger logger, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IApplicationStateService applicationStateService, IPostBoxApiService postBoxApiService)
            : base(logProvider, navigationService)
        {
            _postBoxApiService = postBoxApiService;
            _logger = logger;
            _applicationStateService = applicationStateService;

            // If any setup step throws, the exception is logged and construction still completes,
            // so properties assigned after the failing step stay null.
            try
            {
                IsRefreshing = new ReactiveProperty<bool>(this, nameof(IsRefreshing), false, false);
                ListItems = new ReactiveProperty<List<Deliverer>>(this, nameof(ListItems), new List<Deliverer>(), false);

                CanGoBack.Value = true;

                ToDetailPage = new ReactiveAsyncCommand<Deliverer>(NavigateToDetailPage);
            }
            catch (Exception e)
            {
                logger.LogException(e, ".ctor");
            }
        }

        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();

                // Both subscriptions are created only here, so executions of RefreshCommand or
                // AddDelivererCommand before Initialize has run are not seen by them.
                FetchDeliverersWhenPageComesToForeground();
                NavigateToAddDelivererPageOnCommand();
            }
            catch (Exception e)
            {
                _logger.LogException(e, nameof(Initialize));
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Every appearance pushes a refresh, but the fetch pipeline drops the first execution
            // it sees because of Skip(1).
            RefreshCommand.Execute();
        }

        private void FetchDeliverersWhenPageComesToForeground()
        {
            // DistinctUntilChanged keeps repeated Active notifications from starting extra
            // fetches. SelectMany starts one GetDeliverers call per trigger, and Prepare and
            // Finally set and clear IsRefreshing around each call. Retry is given a 10-second
            // interval on the task pool scheduler. The subscription is passed to DependsOn with
            // ViewModelLifeTime.
            Observable.Merge(
                _applicationStateService.OnApplicationStateChanged.DistinctUntilChanged().Where(state => state == ApplicationState.Active).AsUnit(),
                RefreshCommand.Skip(1)
                )
                .SelectMany(_ => _postBoxApiService.GetDeliverers()
                    .Prepare(() => { IsRefreshing.Value = true; })
                    .Finally(() => { IsRefreshing.Value = false; }))
                .Retry(null, TimeSpan.FromSeconds(10), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .Do(deliverers => { ListItems.Value = deliverers; })
                .DoError(err => { _logger.LogException(err, nameof(FetchDeliverersWhenPageComesToForeground)); })
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        private async Task NavigateToDetailPage(Deliverer deliverer)
        {
            await Navigate<DelivererDetailViewModel, Deliverer>(deliverer);
        }

        private void NavigateToAddDelivererPageOnCommand()
        {
            AddDelivererCommand
                .SelectMany(_ =>
                    {
                        // Before the first fetch completes, ListItems is still the initial empty
                        // list, so the onboarding page opens. After a fetch that returned at least
                        // one deliverer, the plain add page opens instead.
                        if (ListItems.Value.Count == 0)
                        {
                            return Observable.FromAsync(() => Navigate<AddDelivererOnBoardingViewModel>());
                        }
                        else
                        {
                            return Observable.FromAsync(() => Navigate<AddDelivererViewModel>());
                        }
                    }
                ).Subscribe().DependsOn(ViewModelLifeTime);
        }
    }
}
