/*
 * Maps notification causes to and from uppercase wire strings, falling back to Unknown in both
 * directions so neither method throws.
 */
namespace quadaRa.Core.Services.PushNotification
{
    public static class NotificationCauseExtensions
    {
        private const string NotificationCauseUnknown = "UNKNOWN";
        private const string NotificationCauseIncomingCall = "INCOMING_CALL";
        private const string NotificationCauseStatusUpdate = "STATUS_UPDATE";
        private const string NotificationCauseFloorBell = "FLOOR_BELL";
        private const string NotificationCauseNewDelivery = "SHIPMENT";

        /// <summary>
        /// Unknown and any value not listed here both serialize to UNKNOWN. The Shipment cause
        /// travels as SHIPMENT.
        /// </summary>
        public static string AsString(this NotificationCause cause) =>
            cause switch
            {
                NotificationCause.StatusUpdate => NotificationCauseStatusUpdate,
                NotificationCause.IncomingCall => NotificationCauseIncomingCall,
                NotificationCause.FloorBell => NotificationCauseFloorBell,
                NotificationCause.Shipment => NotificationCauseNewDelivery,
                _ => NotificationCauseUnknown
            };
        
        /// <summary>
        /// Matching is exact and case-sensitive: "SHIPMENT" gives Shipment, while "shipment",
        /// "UNKNOWN" or null all fall through to Unknown. Every listed cause survives a round trip
        /// through AsString.
        /// </summary>
        public static NotificationCause ToNotificationCause(this string causeString) =>
            causeString switch
            {
                NotificationCauseStatusUpdate => NotificationCause.StatusUpdate,
                NotificationCauseIncomingCall => NotificationCause.IncomingCall,
                NotificationCauseFloorBell => NotificationCause.FloorBell,
                NotificationCauseNewDelivery => NotificationCause.Shipment,
                _ => NotificationCause.Unknown
            };
    }
}
