/*
 * Declares showing notifications for incoming calls, floor calls and shipments, and removing every
 * notification that the given predicate selects.
 */
using System.Threading.Tasks;

namespace quadaRa.Core.Services.PushNotification
{
    public interface INotificationPresenter
    {
        Task ShowIncomingCallNotification(Notification notification);
        Task ShowFloorCallNotification(Notification notification);
        Task ShowShipmentNotification(Notification notification);
        void RemoveNotifications(System.Func<Notification, bool> predicate);
    }
}
