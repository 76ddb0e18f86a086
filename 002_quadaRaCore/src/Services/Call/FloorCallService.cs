/*
 * Reacts to a floor bell push notification by ringing according to the audio settings and alerting
 * the user. When the app is active it shows a toast with a Close action. Otherwise it shows a
 * system notification and waits until the app becomes active. Either path ends in
 * CancelEverything, which stops the ring and removes floor bell notifications. The three
 * disposable fields hold the current ring, wake-up wait and toast, so a new bell replaces the
 * previous ones.
 */
using quadaRa.Core.Common;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.PushNotification;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using Acr.UserDialogs;
using MvvmCross.Localization;
using System;
using System.Reactive.Linq;

namespace quadaRa.Core.Services.Call
{
    public class FloorCallService : IFloorCallService
    {
        private readonly ILogger _logger;
        private readonly IMvxTextProvider _textProvider;
        private readonly IApplicationStateService _stateService;
        private readonly IAudioPlayerService _audioPlayer;
        private readonly ISettingsService _settings;
        private readonly IUserDialogs _userDialogs;
        private readonly IVariables _variables;
        private readonly INotificationPresenter _notificationPresenter;
        private readonly object _gate = new object();
        private IDisposable _ringtoneDisposable;
        private IDisposable _wakeupDisposable;
        private IDisposable _toastDisposable;
        public FloorCallService(ILogger logger, IMvxTextProvider textProvider, IApplicationStateService stateService, IAudioPlayerService audioPlayer, ISettingsService settings, IUserDialogs userDialogs, IVariables variables, INotificationPresenter notificationPresenter)
        {
            _logger = logger;
            _textProvider = textProvider;
            _stateService = stateService;
            _audioPlayer = audioPlayer;
            _settings = settings;
            _userDialogs = userDialogs;
            _variables = variables;
            _notificationPresenter = notificationPresenter;
        }


        public void FloorBellNotificationReceived(Notification notification)
        {
            try
            {
                var text = notification.GetFloorCallInfoText();

                // Falls back to a translated default when the notification carries no text.
                if (string.IsNullOrEmpty(text))
                {
                    text = Translate("FloorBellTriggered");
                }

                // Removes earlier floor bell notifications first, so repeated bells do not stack.
                RemoveNotification();
                StartRinging();

                if (_stateService.LastKnownState == ApplicationState.Active)
                {
                    // The toast lasts FloorBellRingTime, the same span after which the ringing
                    // stops.
                    var config = ToastConfigUtils.CreateInfoConfig(text, _variables.FloorBellRingTime);
                    config.Action = new ToastAction()
                    {
                        Text = Translate("Close"),
                        Action = CancelEverything
                    };
                    _toastDisposable?.Dispose();
                    _toastDisposable = _userDialogs.Toast(config);
                    // Returns so the active app gets no system notification.
                    return;
                }

                // Drops any earlier wait for activation, so only one subscription is pending.
                _wakeupDisposable?.Dispose();
                ShowNotification(notification);

                // FirstAsync completes on the first change to Active, so opening the app cancels
                // the ring and notification once.
                _wakeupDisposable = _stateService.OnApplicationStateChanged
                 .FirstAsync(x => x == ApplicationState.Active)
                 .Subscribe(_ =>
                 {
                     CancelEverything();
                 });
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown to the caller.
                _logger.LogException(e);
            }
        }
        private void StartRinging()
        {
            // lock is reentrant, so the nested lock in StopRinging does not block.
            lock (_gate)
            {
                StopRinging();
                // Any previous ring is already stopped, so with DoRing off the bell stays silent.
                if (!_settings.CurrentSettings.CurrentAudioSettings.DoRing)
                {
                    return;
                }

                // The ring ends after FloorBellRingTime, or as soon as a settings change turns
                // DoRing off.
                _ringtoneDisposable = _audioPlayer.PlayFile(
                     _settings.CurrentSettings.CurrentAudioSettings.FloorBellSound,
                     true,
                     _settings.CurrentSettings.CurrentAudioSettings.DoVibrate,
                     _settings.CurrentSettings.CurrentAudioSettings.DoorBellVolume)
                     .TakeUntil(Observable.Timer(_variables.FloorBellRingTime))
                     .TakeUntil(_settings.OnChanged.Where(x => x.Has(Models.Settings.SettingsChanged.AudioDoRing) && !_settings.CurrentSettings.CurrentAudioSettings.DoRing))
                     .FireAndForget();
            }
        }

        private void StopRinging()
        {
            lock (_gate)
            {
                _ringtoneDisposable?.Dispose();
                _ringtoneDisposable = null;
            }
        }

        /// <summary>
        /// Can run from the toast's Close action or from the app becoming active.
        /// </summary>
        private void CancelEverything()
        {
            StopRinging();
            RemoveNotification();
            _toastDisposable?.Dispose();
        }
        #region Notification

        private void ShowNotification(Notification notification)
        {
            _notificationPresenter.ShowFloorCallNotification(notification);
        }
        private void RemoveNotification()
        {
            // Removes every notification whose cause is FloorBell, not just the latest one.
            _notificationPresenter.RemoveNotifications(n => n.Cause == NotificationCause.FloorBell);
        }
        #endregion
        private string Translate(string translate, params object[] args)
        {
            return _textProvider.GetText(null, null, translate, args);
        }
    }
}
