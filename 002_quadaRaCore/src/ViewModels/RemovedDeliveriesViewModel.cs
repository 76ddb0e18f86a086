/*
 * Polls shipments and deliverers from the postbox API, pairs each shipment with its deliverer and
 * wraps the pair in a DeliveryItemViewModel. It publishes the whole list sorted newest first, plus
 * the subset of removed shipments not delivered today. Four sources trigger a fetch: a timer,
 * RefreshCommand, shipment push notifications and the app becoming active. IsConnected reports
 * whether the latest fetch succeeded, and IsRefreshing is true while a fetch runs. The pipeline is
 * built in Initialize, so nothing is fetched before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Items;

namespace quadaRa.Core.ViewModels
{
    public class RemovedDeliveriesViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Supplies both the timer period and the retry interval for polling.
        /// </summary>
        private readonly IVariables _variables;
        private readonly IPostBoxApiService _postBoxApiService;
        private readonly ILogger _logger;
        private readonly IClipboardService _clipboardService;
        private readonly IUserDialogs _userDialogs;
        private readonly IBasePushNotificationService _pushNotificationService;
        private readonly IDeveloperModeService _developerModeService;
        private readonly IApplicationStateService _applicationStateService;

        public ReactiveProperty<bool> IsRefreshing { get; private set; }

        /// <summary>
        /// Every fetched shipment, sorted by delivery time with the newest first.
        /// </summary>
        public ReactiveProperty<List<DeliveryItemViewModel>> AllDeliveries { get; private set; }

        public ReactiveProperty<List<DeliveryItemViewModel>> RemovedDeliveries { get; private set; }

        public ReactiveCommand RefreshCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Starts false, becomes true after each successful fetch and false after a failed one.
        /// </summary>
        public ReactiveProperty<bool> IsConnected { get; }

        /// <summary>
        /// Starts false even though RemovedDeliveries starts empty. It is only recomputed when a
        /// fetch result arrives.
        /// </summary>
        public ReactiveProperty<bool> NoRemovedDeliveries { get; }

        public RemovedDeliveriesViewModel(IVariables variables, ILogger logger, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IApplicationStateService applicationStateService, IPostBoxApiService postBoxApiService,
            IClipboardService clipboardService, IUserDialogs userDialogs, IBasePushNotificationService pushNotificationService, IDeveloperModeService developerModeService)
            : base(logProvider, navigationService)
        {
            _variables = variables;
            _postBoxApiService = postBoxApiService;
            _logger = logger;
            _clipboardService = clipboardService;
            _userDialogs = userDialogs;
            _pushNotificationService = pushNotificationService;
            _developerModeService = developerModeService;
            _applicationStateService = applicationStateService;
            Title = Translate("PackageListTitle");

            try
            {
                IsConnected = new ReactiveProperty<bool>(this, nameof(IsConnected), false, false);
                IsRefreshing = new ReactiveProperty<bool>(this, nameof(IsRefreshing), false, false);
                AllDeliveries = new ReactiveProperty<List<DeliveryItemViewModel>>(this, nameof(AllDeliveries), new List<DeliveryItemViewModel>(), false);
                RemovedDeliveries = new ReactiveProperty<List<DeliveryItemViewModel>>(this, nameof(RemovedDeliveries), new List<DeliveryItemViewModel>(), false);
                NoRemovedDeliveries = new ReactiveProperty<bool>(this, nameof(NoRemovedDeliveries), false, false);
                CanGoBack.Value = true;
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
                PeriodicallyRefreshShipments();
            }
            catch (Exception e)
            {
                _logger.LogException(e, nameof(Initialize), category: LogCategory.PacketBox);
            }
        }

        private void PeriodicallyRefreshShipments()
        {
            // Each emission of any trigger starts its own fetch through SelectMany, so fetches can
            // overlap. Only shipment-related notifications and transitions into the Active state
            // count as triggers.
            Observable.Merge(
                    Observable.Merge(
                        Observable.Merge(
                            Observable.Interval(_variables.MessagesPollInterval, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler).AsUnit(),
                            RefreshCommand.AsUnit()),
                        _pushNotificationService.OnNotificationReceived.Where(n => n.Cause == NotificationCause.Shipment).AsUnit()),
                    _applicationStateService.OnApplicationStateChanged.DistinctUntilChanged().Where(state => state == ApplicationState.Active).AsUnit()
                ).SelectMany(_ =>
                    _postBoxApiService.GetShipments().Zip(_postBoxApiService.GetDeliverers(), (shipments, deliverers) =>
                        {
                            try
                            {
                                return shipments
                                    .Select(shipment => new DeliveryItemViewModel(
                                        new ShipmentWithDeliverer() {Shipment = shipment, Deliverer = deliverers.FirstOrDefault(deliverer => deliverer.Id == shipment.DelivererId)},
                                        _clipboardService, _userDialogs, _developerModeService, _postBoxApiService)
                                    ).ToList();
                            }
                            catch (Exception e)
                            {
                                // Rethrowing sends the mapping failure down the error path, so
                                // IsConnected becomes false and Retry comes into play.
                                _logger.LogException(e, nameof(PeriodicallyRefreshShipments));
                                throw;
                            }
                        }
                    ).Prepare(() => { IsRefreshing.Value = true; }
                    ).Finally(() => { IsRefreshing.Value = false; })
                ).Do(_ => { IsConnected.Value = true; }
                ).DoError(_ => { IsConnected.Value = false; }
                ).Retry(null, _variables.ShipmentPollInterval, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler
                ).Subscribe(
                    shipments =>
                    {
                        // Sorts in place in descending order, and a null DeliveryTime counts as
                        // DateTime.MinValue. For example, 12:00, 10:00 and null come out in that
                        // order, so undated shipments end up last.
                        shipments.Sort((a, b) => (b.Shipment.DeliveryTime ?? DateTime.MinValue).CompareTo(a.Shipment.DeliveryTime ?? DateTime.MinValue));
                        AllDeliveries.Value = shipments;
                        // Keeps a shipment only when its status is Removed and it has either no
                        // DeliveryTime or a DeliveryTime on a date other than today (local date).
                        // A removed shipment delivered today is left out; one delivered yesterday
                        // or with no time is kept.
                        RemovedDeliveries.Value = shipments.Where(delivery =>
                            delivery.Shipment.Status == ShipmentStatus.Removed && delivery.Shipment.DeliveryTime == null ||
                            delivery.Shipment.Status == ShipmentStatus.Removed && delivery.Shipment.DeliveryTime != null && delivery.Shipment.DeliveryTime.Value.Date != DateTime.Today).ToList();
                        NoRemovedDeliveries.Value = !RemovedDeliveries.Value.Any();
                    },
                    err => { _logger.LogException(err, nameof(PeriodicallyRefreshShipments)); }
                ).DependsOn(ViewModelLifeTime);
        }
    }
}
