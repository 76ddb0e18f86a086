/*
 * Keeps the server's notification registration in step with the device's push tokens and floor
 * bell sound for each active account. Platform code feeds tokens through the two setters into
 * BehaviorSubjects that start empty. OnUpdate combines the tokens with settings and account
 * changes and, for each combined value, sends one update request per active account. The request
 * format is chosen by gateway version, and subclasses supply only the Provider name sent with each
 * request.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using IPClient.Model;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using Xamarin.Forms;
using static quadaRa.Core.Models.Settings.SettingsChangedExtensions;
using SettingsChanged = quadaRa.Core.Models.Settings.SettingsChanged;

namespace quadaRa.Core.Services.PushNotification
{
    public abstract class PushNotificationInfoService
    {
        private readonly ICommonApi _commonApi;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;
        private readonly IGalreRo _galrero;

        protected abstract string Provider { get; }

        /// <summary>
        /// Seeded with an empty string, which OnUpdate filters out, so nothing is sent until a real
        /// token arrives.
        /// </summary>
        private readonly BehaviorSubject<string> _pushNotificationToken = new BehaviorSubject<string>(string.Empty);
        private readonly BehaviorSubject<string> _voipNotificationToken = new BehaviorSubject<string>(string.Empty);

        protected PushNotificationInfoService(ICommonApi commonApi, ISettingsService settingsService, ILogger logger, IGalreRo galrero)
        {
            _commonApi = commonApi;
            _settingsService = settingsService;
            _logger = logger;
            _galrero = galrero;
        }

        public void SetPushNotificationKey(string key) => _pushNotificationToken.OnNext(key);
        public void SetVoipNotificationKey(string key) => _voipNotificationToken.OnNext(key);
        
        public IObservable<Unit> OnUpdate()
        {
            var pushObs = Observable
                .Where(_pushNotificationToken, x => !string.IsNullOrEmpty(x))
                .DistinctUntilChanged();
            // Off iOS the VoIP stream is the push stream itself, so the voip value passed on
            // equals the push token.
            var voipObs = Device.RuntimePlatform == Device.iOS // only iOS does push kit/voip
                ? Observable.Where(_voipNotificationToken, x => !string.IsNullOrEmpty(x))
                    .DistinctUntilChanged() // only listen if true change
                : pushObs;

            // Re-sends when the floor bell sound setting changes or an active account appears.
            // StartWith supplies the current sound, so a first update needs no trigger.
            // CombineLatest holds everything back until both tokens have a non-empty value. Each
            // combined value starts one request per account in the current ActiveAccounts value,
            // and the second SelectMany flattens that list of requests into one stream.
            return Observable
                .Merge(
                    _settingsService.OnChanged
                        .Where(x => x.Has(SettingsChanged.AudioFloorBellSound))
                        .AsUnit(),
                    _galrero.ActiveAccounts
                        .Select(accs => accs?.FirstOrDefault())
                        .WhereNotNull()
                        .AsUnit())
                .Select(_ => _settingsService.CurrentSettings.CurrentAudioSettings.FloorBellSound)
                .StartWith(_settingsService.CurrentSettings.CurrentAudioSettings.FloorBellSound)
                .Where(_ =>
                    _galrero.ActiveAccounts.Value?.FirstOrDefault() != null) // await valid device key + login first
                .CombineLatest(
                    pushObs,
                    voipObs,
                    (floorBellSound, push, voip) => (floorBellSound, push, voip))
                .LogOnNext(_logger, data =>
                    $"updating notification info: Provider:{Provider} DeviceKey:{data.push} DeviceKeyVoip:{data.voip} FloorBellSound:{data.floorBellSound}",
                    LogLevel.Debug, category: LogCategory.PushNotification)
                .SelectMany(tokens => _galrero
                    .ActiveAccounts.Value
                    .Select(acc 
                        => _commonApi.UpdateNotificationInfo(
                            acc,
                            BuildNotificationRequest(tokens.floorBellSound, tokens.push, tokens.voip, acc))
                            .LogError()
                            .IgnoreError())
                    .ToList())
                .SelectMany(x => x)
                .LogOnNext(_logger, _ => "updated notification info", LogLevel.Info, category: LogCategory.PushNotification);
        }

        /// <summary>
        /// The old format carries only the VoIP key and provider, while the new one also sends the
        /// push key and floor bell sound.
        /// </summary>
        private NotificationInfoRequest BuildNotificationRequest(string floorBellSound, string deviceKey, string deviceKeyVoip, IAccount account) =>
            IsGatewayVersionBelow190(account)
                ? NotificationInfoRequest.CreateOldEndPointModel(deviceKeyVoip, Provider)
                : NotificationInfoRequest.CreateNewEndPointModel(deviceKey, Provider, deviceKeyVoip, floorBellSound);

        /// <summary>
        /// True only for accounts outside the compared cloud domain whose gateway is below 1.9.0. A
        /// missing version counts as 0.0.0, so 1.8.5 or an unknown version uses the old format, and
        /// 1.9.0 uses the new one.
        /// </summary>
        private bool IsGatewayVersionBelow190(IAccount account) =>
            !DomainConverter.DomainsEqual(account?.Domain, "1.devices.cloud.example") //cloud version >1.10. requires new endpoint
            && (account?.GatewayVersion ?? new Version(0, 0, 0)) < new Version(1, 9, 0);
    }
}
