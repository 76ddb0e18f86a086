/*
 * Takes Firebase data messages, turns those with the expected container key into Notification
 * objects and publishes them to observers. It also links incoming SIP calls to incoming-call
 * notifications. OnMessageReceived parses and emits each message, reports incoming calls to the
 * common API for the door-call account, and routes floor-bell and shipment causes. UpdateToken
 * stores the passed-in or fetched FCM token through the FCM info service. The logger and the
 * settings are resolved lazily from the MvvmCross container.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using Android.Gms.Extensions;
using Firebase.Messaging;
using Java.Lang;
using MvvmCross;
using Newtonsoft.Json;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Utils;
using Application = Android.App.Application;
using Notification = quadaRa.Core.Services.PushNotification.Notification;
using Console = System.Console;
using Exception = System.Exception;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;

namespace quadaRa.Droid.Services.PushNotification
{
    public class PushNotificationService : Java.Lang.Object, IPushNotificationService
    {
      
        /// <summary>
        /// Backing field for Logger. The constructor and HandleFloorBellNotification read it
        /// directly.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Data-payload key whose value holds a JSON object of notification fields. Messages
        /// without it are ignored.
        /// </summary>
        private const string NotificationCointainerKey = "meltenex";

        /// <summary>
        /// On first read, resolves ILogger from the container. If that fails or throws, it falls
        /// back to a LogCat logger, which then logs the exception.
        /// </summary>
        private ILogger? Logger
        {
            get
            {
                if (_logger == null)
                {
                    try
                    {
                        if (!Mvx.IoCProvider.TryResolve(out _logger))
                        {
                            Android.Util.Log.Error("MELTENEX", $"{nameof(PushNotificationService)}: cannot resolve {typeof(ILogger).FullName}");
                            _logger = new LogCat();
                        }
                    }
                    catch (Exception e)
                    {
                        _logger = new LogCat();
                        _logger.LogException(e);
                    }
                }
                return _logger;
            }
        }

        private readonly IApplicationStateService _applicationStateService;

        /// <summary>
        /// Holds the constructor's INVITE subscription, attached through DependsOn.
        /// </summary>
        private readonly Disposer _disposer = new Disposer();
        /// <summary>
        /// Subject behind OnNotificationReceived. A plain Subject replays nothing, so a subscriber
        /// only sees pushes that arrive after it subscribes.
        /// </summary>
        private readonly Subject<Notification> _onPushnotificationReceived = new Subject<Notification>();
        /// <summary>
        /// Subject behind OnNotificationAction, fed only by OnNotificationActionTriggered.
        /// </summary>
        private readonly Subject<(Notification, NotificationAction)> _onNotificationAction =
            new Subject<(Notification, NotificationAction)>();
        private readonly ICommonApi _commonApi;

        private ISettingsService _settings;
        private FcmPushNotificationInfoService _infoService;
        private readonly IGalreRo _galrero;

        /// <summary>
        /// Resolved from the container on first use, then cached.
        /// </summary>
        private ISettingsService Settings => _settings ?? (_settings = Mvx.IoCProvider.Resolve<ISettingsService>());


        public IObservable<Notification> OnNotificationReceived => _onPushnotificationReceived;
        public IObservable<(Notification, NotificationAction)> OnNotificationAction => _onNotificationAction;

        public PushNotificationService(IApplicationStateService applicationStateService, ICommonApi commonApi, ISipService sipService, IAlarmService alarmService, FcmPushNotificationInfoService infoService, INotificationPresenter notificationPresenter, IGalreRo galrero)
        {
            _applicationStateService = applicationStateService;
            _commonApi = commonApi;
            _infoService = infoService;
            _galrero = galrero;

            // Runs before the pipeline below subscribes, so the channels exist before any
            // incoming-call notification is shown.
            NotificationChannelCreator.EnsureNotificationChannelsAreCreated(null);

            // A notification is shown only once an INVITE or re-INVITE and at least one push
            // notification have both arrived. CombineLatest then pairs each call with the latest
            // push notification. Repeated emissions for the same call are dropped, and nothing is
            // shown while the app is in a call. The state stream starts as Inactive, so it does
            // not block CombineLatest before the first state change.
            sipService.OnInvite.LogOnNext(Logger, call => $"Received INVITE to call: {call.CallID}")
                .Merge(sipService.OnReInvite.DistinctUntilChanged().LogOnNext(Logger, call => "Incoming ReInvite in PushNotificationService: " + call.CallID))
                .WhereNotNull()
                .CombineLatest(_applicationStateService.OnApplicationStateChanged.StartWith(ApplicationState.Inactive),
                    OnNotificationReceived,
                    (call, state, notification) => (call, state, notification))
                .DistinctUntilChanged(x => x.call)
                .Where(x => x.state != ApplicationState.InCall)
                .LogOnNext(Logger, call => $"This INVITE is a new call -> showing Notification...")
                .Schedule()
                .SelectMany(x => Observable.FromAsync(() => notificationPresenter.ShowIncomingCallNotification(x.notification), Schedulers.TaskPool)
                    .LogError().IgnoreError())
                .Subscribe()
                .DependsOn(_disposer, "OnInvite");

            alarmService.Initialize();

            // _logger is already set here, because building the pipeline above read the Logger
            // property.
            _logger.Log($"Push Notifications can now be received");
        }



        /// <summary>
        /// With no token passed, the current one is fetched from Firebase on the task pool before
        /// it is stored. Errors from the fetch are logged.
        /// </summary>
        public void UpdateToken(string? token = null)
        {
            // The lambda overwrites the captured token parameter with the fetched value, so a
            // passed-in or fetched token reaches SetPushNotificationKey the same way. The returned
            // subscription is not kept.
            Observable.FromAsync(async () =>
                {
                    if (token == null)
                    {
                        token = (await FirebaseMessaging.Instance.GetToken()).ToString();
                    }
                    return token;
                }, Schedulers.TaskPool)
                .Subscribe(t => _infoService.SetPushNotificationKey(t), e => Logger?.LogException(e));
        }

        /// <summary>
        /// Every exception, including JSON and Notification construction errors, is caught and
        /// logged. Since nothing here is awaited, the returned task completes once processing ends.
        /// </summary>
        public async Task OnMessageReceived(RemoteMessage message)
        {
            try
            {
                var everything = "";
                // Builds one key:value line per data entry, only for the log.
                foreach (var (key, value) in message.Data)
                {
                    everything += key + ":" + value + "\n";
                }
                
                Logger?.Log($"message received:\n{everything}");
                
                
                //just make sure we are dealing with the right Notifications
                if (!message.Data.ContainsKey(NotificationCointainerKey))
                {
                    return;
                }

                var messageDataString = message.Data[NotificationCointainerKey];
                
                // The container value is itself a JSON object of string pairs. For example,
                // {"x":"1"} gives one entry, x mapped to 1. A value that is not such an object
                // throws and ends in the catch.
                var messageData = JsonConvert.DeserializeObject<Dictionary<string, string>>(messageDataString);

                var notification = new Notification(messageData);

                // Observers get a second Notification built from the same data, not the instance
                // used below for the cause checks.
                _onPushnotificationReceived.OnNext(new Notification(messageData));

                if (notification.Cause == NotificationCause.IncomingCall)
                {
                    // Reports the incoming call ID to the common API with the door-call account.
                    // The chain is started but not awaited, so its errors do not reach the catch
                    // below.
                    _galrero.GetDoorCallAccount().SelectMany(account => { return _commonApi.NotificationReceived(account, notification.GetIncomingCallId()); }).FireAndForget();
                }

                // Any other cause, incoming call included, gets no further handling here.
                switch (notification.Cause)
                {
                    case NotificationCause.FloorBell:
                        HandleFloorBellNotification(notification);
                        break;
                    case NotificationCause.Shipment:
                        HandleShipmentNotification(notification);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger?.Log($"Critical Exception while receiving Push Notification", LogLevel.Error);
                Logger?.LogException(e);
            }
        }

        /// <summary>
        /// Only logs the notification.
        /// </summary>
        private void HandleShipmentNotification(Notification notification)
        {
            Logger.Log($"new SHIPMENT notification: {notification}");
        }

        /// <summary>
        /// Resolved on each call. If no IFloorCallService is registered, the bell is only logged as
        /// an error.
        /// </summary>
        private void HandleFloorBellNotification(Notification notification)
        {
            if (Mvx.IoCProvider.TryResolve(out IFloorCallService floorCallService))
            {
                floorCallService.FloorBellNotificationReceived(notification);
            }
            else
            {
                _logger.Log($"could not resolve IFloorCallService", LogLevel.Error);
            }
        }

        /// <summary>
        /// Logs the action with its notification, then publishes the pair to OnNotificationAction
        /// subscribers.
        /// </summary>
        public void OnNotificationActionTriggered(Notification notification, NotificationAction action)
        {
            Logger.Log($"NotificationAction: {action.AsString()}\n{notification}");
            _onNotificationAction.OnNext((notification, action));
        }
    }

    /// <summary>
    /// Push info service whose provider name is FCM. It forwards all its dependencies to the base
    /// class unchanged.
    /// </summary>
    public class FcmPushNotificationInfoService : PushNotificationInfoService
    {
        protected override string Provider => "FCM";

        public FcmPushNotificationInfoService(ICommonApi commonApi, ISettingsService settingsService, ILogger logger, IGalreRo galrero) : base(commonApi, settingsService, logger, galrero)
        {
        }
    }
}
