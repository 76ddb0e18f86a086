/*
 * Handles shipment push notifications through two independent subscriptions. The first shows a
 * notification for every shipment push. The second handles pushes whose shipment status is
 * Delivered: it reloads the shipment list and sets the delivered badge from that list.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Postbox;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Standalone
{
    public class ShipmentNotificationHandler : Disposer, IShipmentNotificationHandler
    {
        private readonly IBasePushNotificationService _pushNotificationService;
        private readonly INotificationPresenter       _notificationPresenter;
        private readonly IBadgeService                _badgeService;
        private readonly IPostBoxApiService           _postBoxApiService;

        public ShipmentNotificationHandler(IBasePushNotificationService pushNotificationService,
            INotificationPresenter notificationPresenter, IBadgeService badgeService
            , IPostBoxApiService postBoxApiService
            )
        {
            _pushNotificationService = pushNotificationService;
            _notificationPresenter   = notificationPresenter;
            _badgeService = badgeService;
            _postBoxApiService = postBoxApiService;

            Initialize();
        }

        private void Initialize()
        {
            // Each notification is shown on the task pool, with LogError and IgnoreError applied
            // per notification, so a failed display does not end this subscription.
            _pushNotificationService.OnNotificationReceived
                .Where(n => n.Cause == NotificationCause.Shipment)
                .SelectMany(notification =>
                    Observable.FromAsync(() => _notificationPresenter.ShowShipmentNotification(notification),
                            Schedulers.TaskPool)
                        .LogError().IgnoreError())
                .Subscribe().DependsOn(this);

            _pushNotificationService.OnNotificationReceived
                .Where(n => n.Cause == NotificationCause.Shipment)
                .Where(n => n.GetShipmentStatus() == ShipmentStatus.Delivered)
                .SelectMany(notification => _postBoxApiService.GetShipments().LogError().IgnoreError())
                .Subscribe(shipments => {
                    // This sets an absolute count rather than incrementing. If the reload returns
                    // five shipments and two are Delivered, the badge becomes 2. Reloads can
                    // overlap under SelectMany, so the last one to finish wins.
                    // StatusNotificationHandler also writes this badge.
                    _badgeService.DeliveredShipmentsBadgeCount.Value = shipments.Count(s => s.Status == ShipmentStatus.Delivered);
                }).DependsOn(this)   ;
        }
    }
}
