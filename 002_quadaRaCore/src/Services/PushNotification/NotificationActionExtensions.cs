/*
 * Converts notification actions to and from their lowercase wire strings.
 */
using System;

namespace quadaRa.Core.Services.PushNotification
{
    public static class NotificationActionExtensions
    {
        private const string NotificationActionClick = "click";
        private const string NotificationActionDismiss = "dismiss";

        /// <summary>
        /// Only Click and Dismiss map. Any other value, such as an undefined integer cast to the
        /// enum, throws ArgumentException.
        /// </summary>
        public static string AsString(this NotificationAction action) =>
            action switch
            {
                NotificationAction.Click => NotificationActionClick,
                NotificationAction.Dismiss => NotificationActionDismiss,
                _ => throw new ArgumentException($"unknown action {action}", nameof(action))
            };
        
        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, null included, gives null rather
        /// than throwing.
        /// </summary>
        public static NotificationAction? ToNotificationAction(this string actionString) =>
            actionString switch
            {
                NotificationActionClick => NotificationAction.Click,
                NotificationActionDismiss => NotificationAction.Dismiss,
                _ => (NotificationAction?) null
            };
    }
}
