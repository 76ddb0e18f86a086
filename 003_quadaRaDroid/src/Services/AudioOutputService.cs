/*
 * Plays call audio on Android. Mu-law bytes read from the base class reader are decoded to 16-bit
 * PCM and streamed into an AudioTrack. Start requests call audio focus and, under the shared lock,
 * rebuilds the track at the VoIP sample rate with the talk volume. Stop releases focus and tears
 * the track down under the same lock. One TaskObservable, _onStop, marks the lifetime of each
 * playback run, and the write loop, the loudness enhancer and the speaker-mode subscription all
 * end with it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Android.Media;
using Android.Media.Audiofx;
using Android.OS;
using quadaRa.Core;
using quadaRa.Core.Common;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using Stream = Android.Media.Stream;

namespace quadaRa.Droid.Services
{
    public class AudioOutputService : BaseAudioOutputService
    {
        /// <summary>
        /// Start and Stop each wait at most this many milliseconds, 5 seconds, for the lock.
        /// </summary>
        const double StartStopTimeout = 5000;

        int _buffsize;
        AudioTrack _audioTrack;
        /// <summary>
        /// Completed when a run stops. IsRunning is true only while a run's _onStop exists and has
        /// not terminated.
        /// </summary>
        TaskObservable _onStop;
        readonly IAudioFocusService _audioFocusService;
        readonly ICallControlService _callControlService;
        readonly IVariables _variables;
        IDisposable _gainDisposable;
        readonly ISettingsService _settings;

        public AudioOutputService(
            ILogger logger,
            IAudioFocusService audioFocusService,
            ICallControlService callControlService,
            IVariables variables,
            ISettingsService settings) : base(logger)
        {
            _audioFocusService = audioFocusService;
            _callControlService = callControlService;
            _variables = variables;
            _settings = settings;
        }

        public override void Start()
        {
            _audioFocusService.RequestAudioFocus(AudioType.Call);

            using (_lock.Lock(timeout: TimeSpan.FromMilliseconds(StartStopTimeout)))
            {
                StartAudioTrack(Constants.VoipAudioSampleRate, _settings.CurrentSettings.CurrentAudioSettings.TalkVolume);
            }
        }

        public override void Stop()
        {
            _audioFocusService.ReleaseAudioFocus();

            using (_lock.Lock(timeout: TimeSpan.FromMilliseconds(StartStopTimeout)))
            {
                StopAudioTrack();
            }
        }

        public override bool IsRunning => _onStop != null && !_onStop.IsTerminated;

        void StartAudioTrack(int sampleRate, float volume)
        {
            try
            {
                // Any previous run is torn down first, so calling Start twice replaces the track
                // instead of leaving the old one playing.
                _onStop?.Complete();
                _onStop?.Dispose();
                _audioTrack?.Stop();
                _audioTrack?.Dispose();
                _audioTrack = null;
                _onStop = new TaskObservable();

                // Minimum buffer for mono 16-bit PCM at this rate. The track gets twice that: a
                // 1,280-byte minimum, for example, gives a 2,560-byte buffer.
                _buffsize = AudioTrack.GetMinBufferSize(sampleRate, ChannelOut.Mono, Android.Media.Encoding.Pcm16bit);
                // From API 29 the track is built from attributes marking voice-communication
                // speech, and session id 0 lets the system generate a session. Older versions use
                // the stream-type constructor on the music stream.
                if ((int)Build.VERSION.SdkInt >= 29)
                {
                    var audioAttributes          = new AudioAttributes.Builder().SetContentType(AudioContentType.Speech).SetUsage(AudioUsageKind.VoiceCommunication).Build();
                    var androidAudioFormat       = new AudioFormat.Builder().SetEncoding(Encoding.Pcm16bit).SetChannelMask(ChannelOut.Mono).SetSampleRate(sampleRate).Build();

                    _audioTrack = new AudioTrack(
                        audioAttributes,
                        androidAudioFormat,
                        _buffsize * 2,
                        AudioTrackMode.Stream,
                        0);
                }
                else
                    _audioTrack = new AudioTrack(
                        Stream.Music,
                        sampleRate,
                        ChannelOut.Mono,
                        Android.Media.Encoding.Pcm16bit,
                        _buffsize * 2,
                        AudioTrackMode.Stream);

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    // The volume is scaled by the track maximum, so 0.5 gives half of it. Before
                    // API 21 the same gain is set on both stereo channels.
                    _audioTrack.SetVolume(volume * AudioTrack.MaxVolume);
                }
                else
                {
                    _audioTrack.SetStereoVolume(volume * AudioTrack.MaxVolume, volume * AudioTrack.MaxVolume);
                }

                // The enhancer is tied to _onStop. On each speaker mode change its target gain
                // comes from the hands-free or phone multiplier, truncated to int: 600.7, for
                // example, becomes 600 millibels.
                if (HasLoudnessEnhancerEffectAvailable())
                {
                    var enhancer = new LoudnessEnhancer(_audioTrack.AudioSessionId).DependsOn(_onStop);
                    _gainDisposable?.Dispose();
                    _gainDisposable = _callControlService.OnSpeakerModeChanged()
                        .TakeUntil(_onStop)
                        .Subscribe(mode =>
                        {
                            enhancer.SetEnabled(false);
                            enhancer.SetTargetGain((int)(mode == SpeakerMode.HandsFree ? this._variables.HandsFreeVolumeMultiplier : this._variables.PhoneSpeakerVolumeMultiplier));
                            enhancer.SetEnabled(true);
                        });
                }

                _audioTrack.Play();
                // The loop keeps reading, decoding and writing packets until its handler is
                // disposed. Errors are only logged, and the subscription ends at _onStop.
                new TaskObservable(handler =>
                {
                    byte[] audioData = new byte[Constants.AudioPacketDataSize];
                    // Each mu-law byte decodes to one 16-bit sample, so the output holds twice as
                    // many bytes, matching the Pcm16bit track format.
                    byte[] decodedData = new byte[audioData.Length * 2];

                    while (!handler.IsDisposed)
                    {
                        for (int i = 0; i < audioData.Length; i++)
                            audioData[i] = _audioReader.ReadByte();

                        MuLawDecoder.MuLawDecode(audioData, decodedData, volume);

                        _audioTrack.Write(decodedData, 0, decodedData.Length);
                    }
                })
                    .TakeUntil(_onStop)
                    .Subscribe(
                        _ => { },
                        (err) => { _logger.LogException(err, category: LogCategory.Audio); })
                    .DependsOn(_onStop);
            }
            catch (Exception ex)
            {
                _logger.Log("could not start audio output", LogLevel.Error, category: LogCategory.Audio);
                _logger.LogException(ex, category: LogCategory.Audio);
            }
        }

        /// <summary>
        /// Completing _onStop ends the write loop and the enhancer subscription before the track is
        /// stopped and disposed. Setting _onStop to null makes IsRunning false.
        /// </summary>
        private void StopAudioTrack()
        {
            _onStop?.Complete();
            _onStop = null;

            _audioTrack?.Stop();
            _audioTrack?.Dispose();
            _audioTrack = null;
        }

        /// <summary>
        /// True only if the device lists an effect whose type equals the loudness enhancer type. A
        /// null query result or a null type constant counts as not available.
        /// </summary>
        private bool HasLoudnessEnhancerEffectAvailable()
        {
            var queryResult = AudioEffect.QueryEffects() ?? Array.Empty<AudioEffect.Descriptor>();
            return queryResult.Any(d => AudioEffect.EffectTypeLoudnessEnhancer?.Equals(d.Type) == true);
        }
    }
}
