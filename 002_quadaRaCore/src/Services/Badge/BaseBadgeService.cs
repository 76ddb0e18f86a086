/*
 * Keeps the app icon badge equal to unseen calls plus delivered shipments. Both counters start at
 * 0, so the sum 0 is sent at once, and each later change to either counter sends the new total to
 * UpdateAppIconBadgeCount on the task pool.
 */
using quadaRa.Core.Common;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace quadaRa.Core.Services.Badge
{
    public abstract class BaseBadgeService :  Disposer, IBadgeService
    {
        public IReactiveProperty<int> UnseenCallsBadgeCount { get; } = new ReactiveProperty<int>(0);

        public IReactiveProperty<int> DeliveredShipmentsBadgeCount { get; } = new ReactiveProperty<int>(0);

        public BaseBadgeService(ILogger logger)
        {
            // Each update's error is logged and dropped inside SelectMany, so one failed update
            // does not end the subscription, which DependsOn(this) ties to the service's lifetime.
            UnseenCallsBadgeCount
                .CombineLatest(DeliveredShipmentsBadgeCount, (calls, shipments) => calls + shipments)
                .Schedule(NextOn.TaskPool)
                .SelectMany(sum => Observable.FromAsync(() => UpdateAppIconBadgeCount(sum))
                .DoError(err =>
                {
                    logger.LogException(err);

                })
                .IgnoreError())
                .Subscribe()
                .DependsOn(this);
        }

        protected abstract Task UpdateAppIconBadgeCount(int count);
    }
}
