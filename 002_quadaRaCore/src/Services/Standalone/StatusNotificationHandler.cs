/*
 * Copies the badge counts carried in status-update pushes into the missed-call and
 * delivered-shipment badges.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Standalone
{
    public class StatusNotificationHandler : Disposer, IStatusNotificationHandler
    {
        private readonly IBasePushNotificationService _pushNotificationService;
        private readonly IBadgeService _badgeService;

        public StatusNotificationHandler(IBasePushNotificationService pushNotificationService
            , IBadgeService badgeService
            )
        {
            _pushNotificationService = pushNotificationService;
            _badgeService = badgeService;

            Initialize();
        }

        private void Initialize()
        {
            // The null-conditional operator drops null notifications, because their Cause is null
            // and never equals StatusUpdate.
            _pushNotificationService
                .OnNotificationReceived
                .Where(n => n?.Cause == NotificationCause.StatusUpdate)
                .Subscribe(notification => {
                    // Each count is optional and is applied only when present, replacing the old
                    // value. For example, a push carrying only a missed count of 3 sets that badge
                    // to 3 and leaves the delivered badge unchanged.
                    var (newMissed, newDelivered) = notification.GetStatusInfo();

                    if(newMissed.HasValue)
                    {
                        _badgeService.UnseenCallsBadgeCount.Value = newMissed.Value;
                    }

                    if(newDelivered.HasValue)
                    {
                        _badgeService.DeliveredShipmentsBadgeCount.Value = newDelivered.Value;
                    }
                }).DependsOn(this);
        }
    }
}
