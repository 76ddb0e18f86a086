/*
 * Rings the doorbell sound for each new incoming SIP call and stops it when that call ends, is
 * accepted or declined, or after a timeout. Initialize subscribes to the incoming-call stream and
 * returns that subscription, so nothing rings until it is called. Each call reads the current
 * audio settings. If ringing is enabled, it switches the speaker to hands-free through the call
 * control service, then starts playback. Two SerialDisposable fields hold the outer subscription
 * and the current playback subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Services.Sip;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Call
{
    public class AlarmService : IAlarmService
    {
        private readonly ILogger _logger;
        private readonly IVariables _variables;
        private readonly ISipIncomingCallService _incomingCallService;
        private readonly ICallControlService _callControlService;
        private readonly IAudioPlayerService _audioPlayer;
        private readonly ISettingsService _settings;
        private readonly ISipService _sipService;
        /// <summary>
        /// Assigning a SerialDisposable's Disposable disposes whatever it held before, so setting
        /// either field to null ends the subscription it was holding.
        /// </summary>
        private readonly SerialDisposable _initialized = new SerialDisposable();
        private readonly SerialDisposable _ringing = new SerialDisposable();

        public AlarmService(ILogger logger, IVariables variables, ISipIncomingCallService incomingCallService, ICallControlService callControlService, ISipService sipService, IAudioPlayerService audioPlayer, ISettingsService settings)
        {
            _logger = logger;
            _variables = variables;
            _incomingCallService = incomingCallService;
            _callControlService = callControlService;
            _sipService = sipService;
            _audioPlayer = audioPlayer;
            _settings = settings;
        }

        public IDisposable Initialize()
        {
            return _incomingCallService.OnReceiveIncomingCall
                .WhereNotNull()
                .DistinctUntilChanged()
                .LogOnNext(_logger, call => $"incoming call in HomeViewModel (for ringtone): {call.CallID}", LogLevel.Info, "Initialize", category: LogCategory.SipCall)
                .Subscribe(call =>
                {
                    // Errors from reading settings or starting playback are caught and logged
                    // here, so a failure for one call is not thrown out of the handler.
                    try
                    {
                        var audioSettings = _settings.CurrentSettings.CurrentAudioSettings;
                        // With DoRing off, only a log line is written and the speaker mode is left
                        // unchanged.
                        if (audioSettings.DoRing)
                        {
                            // This pushes HandsFree onto the call control service's speaker-mode
                            // subject before the sound starts.
                            _callControlService.ChangeSpeaker(SpeakerMode.HandsFree);
                            _logger.Log($"Playing Ringtone '{_settings.CurrentSettings.CurrentAudioSettings.DoorBellSound}'", LogLevel.Info, "Initialize", category: LogCategory.Audio);
                            // Playback stops at the first of four events. One is a SIP end event
                            // whose call has this CallID; ends with a null call or another CallID
                            // are ignored. The others are this call's accept, its decline, or
                            // IncomingCallTimeout elapsing. For example, with a 30-second timeout
                            // and no answer, the timer completes the sequence at 30 seconds.
                            _audioPlayer.PlayFile(audioSettings.DoorBellSound, true, audioSettings.DoVibrate, audioSettings.DoorBellVolume)
                                .TakeUntil(_sipService.OnEnd
                                    .Where(x => x.Item1 != null && x.Item1.CallID == call.CallID))
                                .TakeUntil(call.OnAccept)
                                .TakeUntil(call.OnDecline)
                                .TakeUntil(Observable.Timer(_variables.IncomingCallTimeout))
                                .LogError(category: LogCategory.Audio)
                                .Subscribe(
                                    _ => { },
                                    err =>
                                    {
                                        _logger.Log("error playing ringtone", LogLevel.Error, "Initialize", category: LogCategory.Audio);
                                        _logger.LogException(err, "Initialize", category: LogCategory.Audio);
                                        // After a playback error the held subscription is cleared,
                                        // just as after normal completion.
                                        _ringing.Disposable = null;
                                    },
                                    () =>
                                    {
                                        _logger.Log("ringtone playback stopped", LogLevel.Info, "Initialize", category: LogCategory.Audio);
                                        _ringing.Disposable = null;
                                    })
                                .DependsOn(_ringing);
                        }
                        else
                            _logger.Log("Ringtone is deactivated", LogLevel.Info, "Initialize", category: LogCategory.Audio);

                    }
                    catch (Exception ex)
                    {
                        _logger.LogException(ex, "Initialize", category: LogCategory.Audio);
                    }
                })
                .DependsOn(_initialized);
        }
    }
}
