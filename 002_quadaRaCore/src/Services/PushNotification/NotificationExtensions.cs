/*
 * Reads typed values out of a notification's MeltenexPayload string map. Each method returns null
 * instead of throwing when its key is missing or the value can't be interpreted.
 */
using quadaRa.Core.Models.Postbox;

namespace quadaRa.Core.Services.PushNotification
{
    public static class NotificationExtensions
    {
        public static string GetIncomingCallId( this Notification n)
            => n.MeltenexPayload.TryGetValue("call-id", out var val) ? val : null;

        public static string GetIncomingCallerName( this Notification n)
            => n.MeltenexPayload.TryGetValue("caller-name", out var val) ? val : null;

        /// <summary>
        /// Only the exact lowercase values delivered and removed are recognized. Anything else, or
        /// a missing key, gives null.
        /// </summary>
        public static ShipmentStatus? GetShipmentStatus(this Notification n) =>
            n.MeltenexPayload.TryGetValue("status", out var statusString)
                ? statusString switch
                {
                    "delivered" => ShipmentStatus.Delivered,
                    "removed" => ShipmentStatus.Removed,
                    _ => null
                }
                : null;

        /// <summary>
        /// Returns (unviewed call log entries, delivered shipments). A missing key is replaced by
        /// an empty string, so TryParse fails and that element is null. For example, a payload
        /// holding only deliveredShipments "4" gives (null, 4).
        /// </summary>
        public static (int?, int?) GetStatusInfo(this Notification n) =>
            (int.TryParse(
                 n.MeltenexPayload.TryGetValue("unviewedCallLogEntries", out var unviwedString) 
                     ? unviwedString 
                     : string.Empty, 
                 out var unviewedCount)
                 ? (int?) unviewedCount
                 : null,
            int.TryParse(
                     n.MeltenexPayload.TryGetValue("deliveredShipments", out var deliveredString) 
                     ? deliveredString 
                     : string.Empty, 
                     out var deliveredCount)
                 ? (int?) deliveredCount
                 : null);
        
        public static string GetFloorCallInfoText(this Notification n) =>
            n.MeltenexPayload.TryGetValue("info-text", out var val) ? val : null;
    }
}
