/*
 * Defines the push notification events. OnNotificationReceived emits notifications, and
 * OnNotificationAction pairs a notification with a click or a dismiss. NotificationCause names
 * causes such as an incoming call, a floor bell or a shipment.
 */
using System;

namespace quadaRa.Core.Services.PushNotification
{
    public enum NotificationAction
    {
        Click,
        Dismiss
    }

    public enum NotificationCause
    {
        Unknown,
        StatusUpdate,
        IncomingCall,
        FloorBell,
        Shipment,
    }

    public interface IBasePushNotificationService
    {
        IObservable<Notification> OnNotificationReceived { get; }
        IObservable<(Notification Notification, NotificationAction Action)> OnNotificationAction { get; }
    }
}
