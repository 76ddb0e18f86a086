/*
 * Shows Android status-bar alerts for three kinds of pushed Notification (incoming door calls,
 * floor calls and shipment changes) and cancels active alerts that match a caller's test. Each
 * public Show method gets a Context, then passes a channel id, a notification id and a builder
 * callback to ShowNotification. ShowNotification creates the NotificationCompat.Builder, copies
 * the push's MeltenexPayload into its extras, lets the callback style it, and posts it through the
 * system NotificationManager. RemoveNotifications reads those extras back from active alerts, so
 * it depends on ShowNotification having stored them. The door-call path first fetches a preview
 * picture through _galreRo and _doorCallApi, and shows it as a big picture when decoding succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Service.Notification;
using AndroidX.Core.App;
using quadaRa.Core;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.DoorCall;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Utils;
using quadaRa.Droid.NotificationHandling;
using LegacyNotification = Android.App.Notification;
using Notification = quadaRa.Core.Services.PushNotification.Notification;
using LegacyNotificationManager = Android.App.NotificationManager;

namespace quadaRa.Droid.Services.PushNotification
{
    public class NotificationPresenter : INotificationPresenter
    {
        /// <summary>
        /// The constructor stores all four dependencies once, and the Show methods read them;
        /// _galreRo and _doorCallApi are used only for the door-call preview.
        /// </summary>
        private readonly ILogger _logger;
        private readonly MvvmCross.Localization.IMvxTextProvider _textProvider;
        private readonly IDoorCallApiService _doorCallApi;
        private readonly IGalreRo _galreRo;

        public NotificationPresenter(ILogger logger, MvvmCross.Localization.IMvxTextProvider textProvider, IDoorCallApiService doorCallApi, IGalreRo galreRo)
        {
            _logger = logger;
            _textProvider = textProvider;
            _doorCallApi = doorCallApi;
            _galreRo = galreRo;
        }

        /// <summary>
        /// Fetches the door-call account and latest preview before posting. Any failure there is
        /// logged, and the alert still goes out with only the bundled icon. Uses fixed id 2, so a
        /// new incoming call replaces an earlier one still shown. Returns without posting when no
        /// Context is available.
        /// </summary>
        public async Task ShowIncomingCallNotification(Notification notification)
        {
            var context = AndroidNotificationExtensions.TryGetContext();

            if (context == null)
            {
                return;
            }

            Bitmap? image = null;

            try
            {
                IAccount account = await _galreRo.GetDoorCallAccount();

                image = await GetLatestCallPreview(account);
            }
            catch (Exception e)
            {
                _logger.LogException(e,
                    logLevel: LogLevel.Error,
                    category: LogCategory.Other);
            }

            try
            {
                await ShowNotification("DraleVik", 2, notification,
                    builder =>
                    {
                        builder
                            .SetAutoCancel(true)
                            .OperatorIf(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop, b => b.SetCategory(NotificationCompat.CategoryCall))
                            .SetPriority(NotificationCompat.PriorityMax)
                            .SetVisibility(NotificationCompat.VisibilityPublic)
                            .SetSmallIcon(Resource.Drawable.notification_icon_badge)
                            .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.notification_icon))
                            .SetVibrate(new long[0])
                            .SetContentIntent(NotificationIntentReceiver.CreateOpenAppIntent(context, notification, NotificationAction.Click))
                            .SetContentTitle(_textProvider.Translate("GenericNotificationTitle"))
                            .SetContentText(_textProvider.Translate("IncomingCallNotificationBody"))
                            .OperatorIf(Build.VERSION.SdkInt >= BuildVersionCodes.O, x => x.SetChannelId("DraleVik"))
                            .SetDeleteIntent(NotificationIntentReceiver.CreateBroadcastActionIntent(context, notification, NotificationAction.Dismiss));
                        // Only a decoded preview overrides the resource large icon set above.
                        // BitmapFactory returns null for data it cannot decode, which leaves the
                        // plain layout.
                        if (image != null)
                        {
                            builder.SetLargeIcon(image);
                            builder.SetStyle(new NotificationCompat.BigPictureStyle()
                            .BigPicture(image)
                            .BigLargeIcon(image));
                        }
                        return builder.Build();
                    });
                AndroidNotificationExtensions.WakeDisplay(5000);
            }
            catch (Exception e)
            {
                _logger.LogException(e,
                    logLevel: LogLevel.Error,
                    category: LogCategory.Other);
            }
        }

        /// <summary>
        /// Unlike the other two Show methods, a missing Context throws here instead of returning,
        /// and nothing is caught at this level. Errors while building and posting are still logged
        /// inside ShowNotification. Fixed id 5 means each floor call replaces the previous one.
        /// </summary>
        public async Task ShowFloorCallNotification(Notification notification)
        {
            var context = AndroidNotificationExtensions.TryGetContext();

            if (context == null)
            {
                throw new NullReferenceException("could not get Context");
            }

            await ShowNotification("DaltaLio", 5,
                notification,
                builder =>
                {
                    // The body text comes from the push's floor-call info and falls back to the
                    // translated FloorBellTriggered text when that info is null.
                    builder
                        .SetAutoCancel(true)
                        .OperatorIf(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop, b => b.SetCategory(NotificationCompat.CategoryCall))
                        .SetPriority(NotificationCompat.PriorityMax)
                        .SetVisibility(NotificationCompat.VisibilityPublic)
                        .SetSmallIcon(Resource.Drawable.notification_icon_badge)
                        .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.notification_icon))
                        .SetVibrate(new long[0])
                        .SetContentIntent(NotificationIntentReceiver.CreateOpenAppIntent(context, notification, NotificationAction.Click))
                        .SetContentTitle(_textProvider.Translate("GenericNotificationTitle"))
                            .SetContentText(notification.GetFloorCallInfoText() ?? _textProvider.Translate("FloorBellTriggered"))
                        .OperatorIf(Build.VERSION.SdkInt >= BuildVersionCodes.O, x => x.SetChannelId("DaltaLio"))
                        .SetDeleteIntent(NotificationIntentReceiver.CreateBroadcastActionIntent(context, notification, NotificationAction.Dismiss));
                    return builder.Build();
                });
        }

        /// <summary>
        /// A fresh random id for each call keeps every shipment alert as its own entry rather than
        /// replacing earlier ones. The default priority and reminder category set it apart from the
        /// call alerts, which use maximum priority.
        /// </summary>
        public async Task ShowShipmentNotification(Notification notification)
        {
            try
            {
                var context = AndroidNotificationExtensions.TryGetContext();

                if (context == null)
                {
                    return;
                }

                await ShowNotification("ElviTra", new Random().Next(), notification,
                    builder =>
                    {
                        // A missing shipment status counts as Delivered, and any status other than
                        // Delivered gets the removed text. For example, a null status shows
                        // ShipmentDeliveredNotification.
                        builder
                            .SetAutoCancel(true)
                            .OperatorIf(Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop, b => b.SetCategory(NotificationCompat.CategoryReminder))
                            .SetPriority(NotificationCompat.PriorityDefault)
                            .SetVisibility(NotificationCompat.VisibilityPublic)
                            .SetSmallIcon(Resource.Drawable.notification_icon_badge)
                            .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.notification_icon))
                            .SetVibrate(new long[0])
                            .SetContentIntent(NotificationIntentReceiver.CreateOpenAppIntent(context, notification, NotificationAction.Click))
                            .SetContentTitle(_textProvider.Translate("GenericNotificationTitle"))
                            .SetContentText((notification.GetShipmentStatus() ?? Core.Models.Postbox.ShipmentStatus.Delivered) == Core.Models.Postbox.ShipmentStatus.Delivered ? _textProvider.Translate("ShipmentDeliveredNotification") : _textProvider.Translate("ShipmentRemovedNotification"))
                            .OperatorIf(Build.VERSION.SdkInt >= BuildVersionCodes.O, x => x.SetChannelId("ElviTra"))
                            .SetDeleteIntent(NotificationIntentReceiver.CreateBroadcastActionIntent(context, notification, NotificationAction.Dismiss));
                        return builder.Build();
                    });

                AndroidNotificationExtensions.WakeDisplay(5000);
            }
            catch (Exception e)
            {
                _logger.LogException(e, logLevel: LogLevel.Error, category: LogCategory.Other);
            }
        }

        /// <summary>
        /// Does nothing below Android M, since NotificationManager.GetActiveNotifications is only
        /// available from API 23. On M and above, a missing Context or manager throws rather than
        /// silently skipping.
        /// </summary>
        public void RemoveNotifications(Func<Notification, bool> predicate)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var context = AndroidNotificationExtensions.TryGetContext();

                if (context == null)
                {
                    throw new NullReferenceException("could not get Context");
                }

                var manager = (LegacyNotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);

                if (manager == null)
                {
                    throw new NullReferenceException("could not get NotificationManager");
                }

                // An empty list is used when the manager reports no active alerts, so the loop
                // then does nothing.
                var existingNotifications = manager?.GetActiveNotifications()?.ToList() ?? new List<StatusBarNotification>();

                foreach (StatusBarNotification notification in existingNotifications)
                {
                    // The predicate sees each active alert rebuilt from its extras, which
                    // ShowNotification fills from MeltenexPayload, so it can match on the same data the
                    // alert was created from.
                    if (predicate(notification.ToNotification()))
                    {
                        // Cancels by the id the alert was posted with, so a match on a door or
                        // floor call cancels id 2 or 5.
                        manager.Cancel(notification.Id);
                    }
                }
            }
        }

        /// <summary>
        /// The shared posting step for all three Show methods, with the work handed to Async.Run.
        /// Exceptions inside are logged and swallowed, so the returned task completes normally even
        /// when nothing was posted. A missing Context also ends quietly with Unit.Default.
        /// </summary>
        private Task ShowNotification(string channelId, int notificationId, Notification notification, Func<NotificationCompat.Builder, LegacyNotification> buildNotification)
        {
            return Async.Run(() =>
            {
                try
                {
                    var context = AndroidNotificationExtensions.TryGetContext();

                    if (context == null)
                    {
                        return Unit.Default;
                    }

                    var manager = (LegacyNotificationManager)context.GetSystemService(Android.Content.Context.NotificationService);
                    // Runs before each post and ahead of building, so whatever channels it sets up
                    // are in place when Notify is called.
                    NotificationChannelCreator.EnsureNotificationChannelsAreCreated(null);

                    NotificationCompat.Builder builder;
                    // On Q and above the builder takes the channel id directly. Older versions use
                    // the channel-less constructor, and the callbacks also pass the same channel
                    // id through a version-gated SetChannelId step.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                    {
                        builder = new NotificationCompat.Builder(context, channelId);
                    }
                    else
                    {
                        builder = new NotificationCompat.Builder(context);
                    }

                    // Extras are set before the callback runs so they end up in the built
                    // notification; RemoveNotifications rebuilds each active alert from these
                    // extras when matching.
                    builder.SetExtras(notification.MeltenexPayload.ToBundle());
                    LegacyNotification notificationToDisplay = buildNotification(builder);
                    manager.Notify(notificationId, notificationToDisplay);
                    AndroidNotificationExtensions.WakeDisplay(5000);
                }
                catch (Exception e)
                {
                    _logger.LogException(e, logLevel: LogLevel.Error, category: LogCategory.Other);
                }
                return Unit.Default;
            });
        }

        /// <summary>
        /// A null or zero-length preview stream becomes an error, which comes out of the await and
        /// is logged by ShowIncomingCallNotification.
        /// </summary>
        private async Task<Bitmap?> GetLatestCallPreview(IAccount account)
        {
            return await _doorCallApi.GetPreviewPicture()
                .SelectMany(
                    x => x is { Length: > 0 }
                        ? Observable.Return(x)
                        : Observable.Throw<Stream>(new Exception("Could not load CallImage")))
                .Select(
                    callImageStream =>
                    {
                        // The using disposes the stream once decoding finishes, whether decoding
                        // succeeds or throws.
                        using (callImageStream)
                        {
                            // Overwrites the byte at offset 3 with 0xe0 and rewinds to the start
                            // before decoding, so the stream must be seekable and writable. A
                            // stream that does not support this throws here, and the error
                            // surfaces from the await.
                            callImageStream.Seek(3, SeekOrigin.Begin);
                            callImageStream.WriteByte(0xe0);
                            callImageStream.Seek(0, SeekOrigin.Begin);

                            return BitmapFactory.DecodeStream(callImageStream);
                        }
                    });
        }
    }
}
