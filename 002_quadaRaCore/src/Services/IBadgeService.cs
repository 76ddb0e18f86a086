/*
 * Reactive badge counters for unseen calls and delivered shipments.
 */
using quadaRa.Core.Common;

namespace quadaRa.Core.Services
{
    public interface IBadgeService
    {
        IReactiveProperty<int> UnseenCallsBadgeCount { get; }
        IReactiveProperty<int> DeliveredShipmentsBadgeCount { get; }
    }
}
