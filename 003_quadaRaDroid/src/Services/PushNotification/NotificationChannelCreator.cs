/*
 * Registers the app's notification channels with Android once per process. Each channel is created
 * lazily by a static property with its own id, display name and importance, and
 * EnsureNotificationChannelsAreCreated hands all five to the notification manager in one call.
 * Registration is skipped below API 26, where channels do not exist, and only a successful call
 * sets the static flag, so a failure or missing context leaves later calls free to try again.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Logger;


namespace quadaRa.Droid.Services.PushNotification
{
    public class NotificationChannelCreator
    {
        /// <summary>
        /// Notifications must be posted with these ids to land in the matching channel; Android
        /// keeps a channel's settings under its id once created.
        /// </summary>
        public const string IncomingCallChannelId = "DraleVik";
        public const string FloorBellChannelId = "DaltaLio";
        public const string BadgeUpdateChannelId = "MELTENEX badge";
        public const string BackgroundChannelId = "MELTENEX background"; 
        public const string ShipmentChannelId = "ElviTra";
        
        /// <summary>
        /// Process-wide; set only after the channels were handed to the notification manager
        /// without error.
        /// </summary>
        private static bool _notificationChannelsRegistered;
        
        private static NotificationChannel _incomingCallChannel;
        private static NotificationChannel _badgeUpdateChannel;
        private static NotificationChannel _floorBellChannel;
        private static NotificationChannel _backgroundChannel;
        private static NotificationChannel _shipmentChannel;

        /// <summary>
        /// Max importance lets the incoming-call notification make sound and pop up on screen.
        /// </summary>
        private static NotificationChannel IncomingCallChannel
        {
            get
            {
                if (_incomingCallChannel == null)
                    _incomingCallChannel = new NotificationChannel(IncomingCallChannelId, "incoming call",
                        NotificationImportance.Max);

                return _incomingCallChannel;
            }
        }
        /// <summary>
        /// Importance None means notifications posted to this channel are not shown.
        /// </summary>
        private static NotificationChannel BadgeUpdateChannel
        {
            get
            {
                if (_badgeUpdateChannel == null)
                    _badgeUpdateChannel = new NotificationChannel(BadgeUpdateChannelId, "badge update",
                        NotificationImportance.None);

                return _badgeUpdateChannel;
            }
        }
        private static NotificationChannel FloorBellChannel
        {
            get
            {
                if (_floorBellChannel == null)
                    _floorBellChannel = new NotificationChannel(FloorBellChannelId, "floor bell",
                        NotificationImportance.Default);

                return _floorBellChannel;
            }
        }
        
        /// <summary>
        /// Min importance keeps the background-service notification silent and out of the status
        /// bar.
        /// </summary>
        private static NotificationChannel BackgroundChannel
        {
            get
            {
                if (_backgroundChannel == null)
                    _backgroundChannel = new NotificationChannel(BackgroundChannelId, "background service",
                        NotificationImportance.Min);
                return _backgroundChannel;
            }
        }
        
        /// <summary>
        /// High importance makes sound and can show as a heads-up notification.
        /// </summary>
        private static NotificationChannel ShipmentChannel
        {
            get
            {
                if (_shipmentChannel == null)
                    _shipmentChannel = new NotificationChannel(ShipmentChannelId, "packet box",
                        NotificationImportance.High);
                return _shipmentChannel;
            }
        }


        /// <summary>
        /// Callers may pass a manager they already hold; otherwise one is fetched from the context
        /// found by TryGetContext.
        /// </summary>
        public static void EnsureNotificationChannelsAreCreated(NotificationManager notificationManager = null)
        {
            if (_notificationChannelsRegistered || (int) Build.VERSION.SdkInt < 26)
                return;

            try
            {
                var b = AndroidNotificationExtensions.TryGetContext();
                if (b != null)
                {
                    // "notification" is the string value of Context.NotificationService.
                    notificationManager ??= (NotificationManager) b.GetSystemService("notification");
                    // Re-creating an existing channel only updates its name and description, so
                    // changes the user made to sound or importance survive a process restart.
                    notificationManager.CreateNotificationChannels(new List<NotificationChannel>
                        {BadgeUpdateChannel, IncomingCallChannel , FloorBellChannel, BackgroundChannel, ShipmentChannel});
    
                    
                    _notificationChannelsRegistered = true;
                    MvvmCross.Mvx.IoCProvider.TryResolve(out ILogger logger);
                    logger?.Log("created notification channels");
                }
                else
                {
                    MvvmCross.Mvx.IoCProvider.TryResolve(out ILogger logger);
                    logger?.Log("could not get context therefore we can't get the current BaseContext", LogLevel.Warning);
                    
                }
            }
            catch (System.Exception ex)
            {
                // The failure is logged through the container's logger if one is registered, and
                // the flag stays false.
                MvvmCross.Mvx.IoCProvider.TryResolve(out ILogger logger);
                logger?.LogException(ex);
            }
        }
    }
}
