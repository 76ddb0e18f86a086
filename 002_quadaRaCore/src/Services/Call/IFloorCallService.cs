/*
 * Declares a handler for a received floor bell push notification.
 */
using quadaRa.Core.Services.PushNotification;

namespace quadaRa.Core.Services.Call
{
    public interface IFloorCallService
    {
        void FloorBellNotificationReceived(Notification notification);
    }
}
