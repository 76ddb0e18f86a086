/*
 * Keeps the shipment lists, connection flag and badge text of a tab up to date by wiring Rx
 * pipelines when Initialize runs. A reload can be triggered by a timer, the refresh command, a
 * shipment push notification or the app turning active. Each reload fetches shipments and
 * deliverers, joins them into item view models, sorts them and splits out the waiting ones. A
 * separate timer checks the packet box account status. Both paths write IsConnected, and BadgeText
 * is written by both the reload and the badge service, so whichever writes last wins. Button
 * commands lead to navigation, and every subscription is tied through DependsOn to either
 * ViewModelLifeTime or the view model itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using quadaRa.Core.Common;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Utils;
using quadaRa.Core.ViewModels.Config;
using quadaRa.Core.ViewModels.Items;
using LogLevel = quadaRa.Core.Models.Logger.LogLevel;
using LogCategory = quadaRa.Core.Models.Logger.LogCategory;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Demo;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Models.Postbox;

namespace quadaRa.Core.ViewModels
{
    public class DeliveryViewModel : BaseNavigationViewModel, ITabViewModel
    {
        private readonly IVariables _variables;
        private readonly IPostBoxApiService _postBoxApiService;
        private readonly ILogger _logger;
        private readonly IBadgeService _badgeService;
        private readonly IClipboardService _clipboardService;
        private readonly IUserDialogs _userDialogs;
        private readonly IBasePushNotificationService _pushNotificationService;
        private readonly IDeveloperModeService _developerModeService;
        private readonly IGalreRo _galreRo;
        private readonly IApplicationStateService _applicationStateService;

        /// <summary>
        /// Besides its UI binding, this command is merged into both the shipment reload and the
        /// connection check, so one press triggers both.
        /// </summary>
        public ReactiveCommand RefreshCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<string> BadgeText { get; }
        public ReactiveProperty<bool> IsTabSelected { get; set; }
        public ReactiveProperty<bool> IsRefreshing { get; private set; }
        public ReactiveProperty<List<DeliveryItemViewModel>> AllDeliveries { get; private set; }
        public ReactiveProperty<List<DeliveryItemViewModel>> WaitingDeliveries { get; private set; }
        public ReactiveProperty<bool> IsConnected { get; }
        public ReactiveProperty<bool> NoShipmentsAtAll { get; }
        public ReactiveCommand ManageDeliverersCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ToRemovedDeliveriesCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Assigned in the constructor with an empty action; the navigation it causes comes from
        /// the subscription made in NavigateToConnectionsPageWhenButtonIsPressed.
        /// </summary>
        public ReactiveCommand ToConnectionsCommand { get; }
        public ReactiveCommand GoToTutorialCommand { get; } = new ReactiveCommand();


        public DeliveryViewModel(IVariables variables, ILogger logger, IMvxLogProvider logProvider, IMvxNavigationService navigationService, IApplicationStateService applicationStateService, IPostBoxApiService postBoxApiService, IBadgeService badgeService, IClipboardService clipboardService, IUserDialogs userDialogs, IBasePushNotificationService pushNotificationService, IDeveloperModeService developerModeService, IGalreRo galreRo) : base(logProvider, navigationService)
        {
            _variables = variables;
            _postBoxApiService = postBoxApiService;
            _logger = logger;
            _badgeService = badgeService;
            _clipboardService = clipboardService;
            _userDialogs = userDialogs;
            _pushNotificationService = pushNotificationService;
            _developerModeService = developerModeService;
            _galreRo = galreRo;
            _applicationStateService = applicationStateService;
            // The title is translated once, at construction, not on each display.
            Title = Translate("PackageListTitle");
            try
            {
                IsConnected = new ReactiveProperty<bool>(this, nameof(IsConnected));
                IsRefreshing = new ReactiveProperty<bool>(this, nameof(IsRefreshing));
                BadgeText = new ReactiveProperty<string>(this, nameof(BadgeText), "");
                IsTabSelected = new ReactiveProperty<bool>(this, nameof(IsTabSelected));
                AllDeliveries = new ReactiveProperty<List<DeliveryItemViewModel>>(this, nameof(AllDeliveries), new List<DeliveryItemViewModel>());
                WaitingDeliveries = new ReactiveProperty<List<DeliveryItemViewModel>>(this, nameof(WaitingDeliveries), new List<DeliveryItemViewModel>());
                NoShipmentsAtAll = new ReactiveProperty<bool>(this, nameof(NoShipmentsAtAll));
                ToConnectionsCommand = new ReactiveCommand(
                    () =>
                    {
                    }
                );
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }

        }
        /// <summary>
        /// The base initialisation runs first, then each pipeline is wired in turn; if any step
        /// throws, the exception is logged under the packet box category and the steps after it are
        /// not wired.
        /// </summary>
        public override async Task Initialize()
        {
            try
            {
                await base.Initialize();
                LogPacketBoxAccount();
                PeriodicallyRefreshShipments();
                PeriodicallyCheckConnection();
                NavigateToMyDeliverersPageWhenButtonPressed();
                NavigateToRemovedDeliveriesPageWhenButtonPressed();
                NavigateToConnectionsPageWhenButtonIsPressed();
                UpdateBadgeCount();
                ShowEmptyState();
            }
            catch (Exception e)
            {
                _logger.LogException(e, LogCategory.PacketBox);
            }
        }

        /// <summary>
        /// For every ActiveAccounts value, fetches the packet box account and logs its user and
        /// domain; errors are only logged, and the subscription is tied to the view model itself
        /// rather than to ViewModelLifeTime.
        /// </summary>
        private void LogPacketBoxAccount()
        {
            _galreRo.ActiveAccounts
                .SelectMany(_ => _galreRo.GetPaketBoxAccount())
                .Subscribe(
                    packetAccount =>
                    {
                        _logger.Log($"using {packetAccount.Username}@{packetAccount.Domain} for Shipments");
                    },
                    err => { _logger.LogException(err); }
                )
                .DependsOn(this);
        }

        /// <summary>
        /// Builds the single long-lived reload pipeline; its results feed AllDeliveries,
        /// WaitingDeliveries, NoShipmentsAtAll and BadgeText.
        /// </summary>
        private void PeriodicallyRefreshShipments()
        {
            // Four triggers are turned into Unit and merged, so any one of them starts a reload:
            // the poll timer on the task-pool scheduler, the refresh command, push notifications
            // whose cause is Shipment, and the app state becoming Active, where
            // DistinctUntilChanged stops repeated Active reports from reloading again.
            Observable.Interval(_variables.MessagesPollInterval, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .AsUnit()
                .Merge(RefreshCommand.AsUnit())
                .Merge(
                    _pushNotificationService.OnNotificationReceived
                        .Where(n => n.Cause == NotificationCause.Shipment)
                        .AsUnit()
                )
                .Merge(
                    _applicationStateService.OnApplicationStateChanged
                        .DistinctUntilChanged()
                        .Where(state => state == ApplicationState.Active)
                        .AsUnit()
                )
                .SelectMany(
                    _ => _postBoxApiService.GetShipments()
                        .Zip(
                            _postBoxApiService.GetDeliverers(),
                            (shipments, deliverers) =>
                            {
                                // Each trigger starts its own fetch through SelectMany, so reloads
                                // can overlap; Zip pairs the shipment result with the deliverer
                                // result before this selector runs.
                                try
                                {
                                    // Each shipment gets the first deliverer whose Id equals its
                                    // DelivererId, or a null Deliverer when none matches.
                                    return shipments
                                        .Select(shipment => new DeliveryItemViewModel(
                                            new ShipmentWithDeliverer()
                                            {
                                                Shipment = shipment,
                                                Deliverer =
                                                    deliverers.FirstOrDefault(deliverer =>
                                                        deliverer.Id == shipment.DelivererId)
                                            },
                                            _clipboardService, _userDialogs, _developerModeService,
                                            _postBoxApiService))
                                        .ToList();
                                }
                                catch (Exception e)
                                {
                                    _logger.LogException(e);
                                    // Rethrowing sends the error down the stream, where DoError
                                    // marks the connection as lost.
                                    throw;
                                }
                            }
                        )
                        .Prepare(
                            () => { IsRefreshing.Value = true; }
                        )
                        .Finally(
                            () => { IsRefreshing.Value = false; })
                )
                .Do(_ =>
                {
                    // Any reload that produces a list counts as evidence of a working connection.
                    IsConnected.Value = true;
                })
                .DoError(_ =>
                {
                    // A failed fetch or join clears IsConnected here before the error reaches
                    // Retry.
                    IsConnected.Value = false;
                })
                .Retry(
                    null,
                    _variables.ShipmentPollInterval,
                    Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler
                )
                .Subscribe(
                    shipments =>
                    {
                        // Sorts newest delivery first, with a missing DeliveryTime treated as
                        // DateTime.MinValue; for example 10:00, none, 12:00 becomes 12:00, 10:00,
                        // none.
                        shipments.Sort((a, b) =>
                            (b.Shipment.DeliveryTime ?? DateTime.MinValue).CompareTo(a.Shipment.DeliveryTime ??
                                                                                     DateTime.MinValue));

                        // The list object is replaced rather than changed in place, so each reload
                        // publishes a new value.
                        AllDeliveries.Value = shipments;
                        // A delivery is waiting when its status is Delivered, or when its removal
                        // time falls on today's date whatever its status.
                        WaitingDeliveries.Value = shipments.Where(delivery =>
                                                    delivery.Shipment.Status == ShipmentStatus.Delivered ||
                                                    (delivery.Shipment.RemovalTime.HasValue &&
                                                     delivery.Shipment.RemovalTime.Value.Date ==
                                                     DateTime.Today))
                                                .ToList();
                        // True only when the reload returned no shipments at all, not when just
                        // the waiting list is empty.
                        NoShipmentsAtAll.Value = !AllDeliveries.Value.Any();
                        // The badge shows how many shipments are Delivered, e.g. three Delivered
                        // out of five gives "3"; UpdateBadgeCount can overwrite it.
                        BadgeText.Value = shipments.Count(shipment =>
                                            shipment.Shipment.Status == ShipmentStatus.Delivered).ToString();

                    },
                    err =>
                    {
                        // Errors that get past Retry are only logged; the lists keep their
                        // previous values.
                        _logger.LogException(err);
                    }
                )
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Polls the packet box account status on ConnectionCheckInterval and on each refresh
        /// press, setting IsConnected from the answer.
        /// </summary>
        private void PeriodicallyCheckConnection()
        {
            // Assigning a new Disposable to a SerialDisposable disposes the previous one, so at
            // most one account lookup subscription is held at a time; the last one is disposed
            // with the view model.
            var accountCheck = new SerialDisposable();
            accountCheck.DependsOn(ViewModelLifeTime);
            // The work is done in Do, so the empty Subscribe at the end is what starts the timer
            // at all.
            Observable.Interval(_variables.ConnectionCheckInterval, Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .AsUnit()
                .Merge(RefreshCommand.AsUnit())
                .Do(a =>
                    {
                        // Each tick starts a fresh nested subscription that replaces the one from
                        // the previous tick. Status results are not awaited or ordered, so a
                        // slower older answer can overwrite a newer one.
                        accountCheck.Disposable = _galreRo.ActiveAccounts
                            .SelectMany(_ => _galreRo.GetPaketBoxAccount())
                            .Subscribe(
                                packetBoxAccount =>
                                {
                                    // This status subscription is not stored in accountCheck, so
                                    // replacing accountCheck on the next tick does not cancel a
                                    // status check that is still running.
                                    _galreRo.CheckAccountStatus(packetBoxAccount)
                                        .Subscribe(
                                            status =>
                                            {
                                                // Any status other than Online counts as
                                                // disconnected.
                                                IsConnected.Value = status == AccountStatus.Online;
                                            },
                                            err => { _logger.LogException(err); }
                                        );
                                },
                                err => { _logger.LogException(err); }
                            );
                    }
                )
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Each press starts a navigation through FromAsync; SelectMany does not wait for an
        /// earlier one, so rapid presses can start several navigations.
        /// </summary>
        private void NavigateToMyDeliverersPageWhenButtonPressed()
        {
            ManageDeliverersCommand
                .SelectMany(x =>
                    Observable.FromAsync(() => base.Navigate<MyDeliverersViewModel>())
                )
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Same pattern as the deliverers button, leading to the removed deliveries page.
        /// </summary>
        private void NavigateToRemovedDeliveriesPageWhenButtonPressed()
        {
            ToRemovedDeliveriesCommand
                .SelectMany(x =>
                    Observable.FromAsync(() => base.Navigate<RemovedDeliveriesViewModel>())
                )
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Same pattern, leading to the connection overview page.
        /// </summary>
        private void NavigateToConnectionsPageWhenButtonIsPressed()
        {
            ToConnectionsCommand
                .SelectMany(x =>
                    Observable.FromAsync(() => base.Navigate<ConnectionOverviewViewModel>())
                )
                .Subscribe()
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Every count from the badge service replaces BadgeText, independently of the count
        /// computed by the reload.
        /// </summary>
        private void UpdateBadgeCount()
        {
            _badgeService.DeliveredShipmentsBadgeCount
                .Subscribe(count =>
                {
                    BadgeText.Value = count.ToString();
                })
                .DependsOn(ViewModelLifeTime);
        }

        /// <summary>
        /// Only links the tutorial command to navigation, with the subscription tied to the view
        /// model itself.
        /// </summary>
        private void ShowEmptyState()
        {
            GoToTutorialCommand
                .SelectMany(_ =>
                    Observable.FromAsync(() =>
                        Navigate<PacketBoxTutorialViewModel>())
                )
                .Subscribe()
                .DependsOn(this);
        }
    }
}
