/*
 * Captures microphone audio for calls on Android and turns it into a stream of mu-law encoded
 * packets. Start and Stop run under a shared lock with a timeout: Start passes the VoIP sample
 * rate and the configured recording volume to StartAudioRecorder, and stopping resets the speaker,
 * then tears down noise suppression and releases the AudioRecord. The constructor ties
 * speaker-mode changes from the call control service to the activity helper's audio mode and wake
 * lock. OnSampleRecorded reads fixed-size blocks on a background task until its subscription is
 * disposed, scaling each sample by the volume and a fixed factor before encoding.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.Media;
using Android.Media.Audiofx;
using quadaRa.Core;
using quadaRa.Core.Common;
using quadaRa.Core.Services;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Call;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Droid.Services.ActivityHelper;

namespace quadaRa.Droid.Services
{
    public partial class AudioRecordingService : BaseAudioRecordingService
    {
        /// <summary>
        /// Extra gain on top of the recording volume; with volume 0.5 a sample of 1000 becomes 1000
        /// × 0.5 × 2 = 1000.
        /// </summary>
        private const float VolumeFactor = 2;

        private AudioRecord _recorder;
        private bool _doNoiseSuppression;
        private NoiseSuppressor _nsp;
        private AcousticEchoCanceler _echoCanceler;
        private float _volume;
        private IActivityHelperService _activityHelperService;
        
        /// <summary>
        /// Milliseconds that Start and Stop wait for the lock.
        /// </summary>
        private const double StartStopTimeout = 5000;
        
        /// <summary>
        /// Resolved from the container on first use and cached.
        /// </summary>
        public IActivityHelperService ActivityHelperService => _activityHelperService ?? (_activityHelperService = MvvmCross.Mvx.IoCProvider.Resolve<IActivityHelperService>());

        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Assigning a new disposable to a SerialDisposable disposes the previous one, so setting
        /// it to null ends the current encoding subscription.
        /// </summary>
        private readonly SerialDisposable _encodingDisposable = new SerialDisposable();
        
        public AudioRecordingService(ILogger logger,
            ICallControlService callControlService,
            ISettingsService settingsService) : base(logger, callControlService)
        {
            _settingsService = settingsService;
            // An ObjectDisposedException raised while switching is caught and logged as a warning,
            // so it does not end this subscription.
            _callControlService.OnSpeakerModeChanged().Schedule(CreateOn.UiThread, NextOn.Background).Subscribe(mode =>
                    {
                        try
                        {
                            // Phone speaker means normal audio mode without the proximity wake
                            // lock; any other mode uses in-communication mode and holds the lock.
                            if (mode == SpeakerMode.PhoneSpeaker)
                            {
                                ActivityHelperService.SetAudioMode(Mode.Normal);
                                ActivityHelperService.ReleaseWakeLock();
                            }
                            else
                            {
                                ActivityHelperService.SetAudioMode(Mode.InCommunication);
                                ActivityHelperService.AcquireWakeLock();
                            }
                        }
                        catch (ObjectDisposedException e)
                        {
                            _logger.Log($"cannot check wakelock: {e.Message}", Core.Models.Logger.LogLevel.Warning);
                        }
                    });
        }

        /// <summary>
        /// The pattern is false both when no recorder exists and when one exists but is not
        /// recording.
        /// </summary>
        public override bool IsRunning => _recorder is {RecordingState: RecordState.Recording};

        public override void Start()
        {
            using (Locker.Lock(_lock, TimeSpan.FromMilliseconds(StartStopTimeout)))
            {
                StartAudioRecorder(Constants.VoipAudioSampleRate, _settingsService.CurrentSettings.CurrentAudioSettings.RecVolume);
            }
        }

        public override void Stop(bool withDispose = true)
        {
            using (Locker.Lock(_lock, TimeSpan.FromMilliseconds(StartStopTimeout)))
            {
                StopAudioRecorder();
            }
        }

        public void StopAudioRecorder()
        {
            // Runs before the early return below, so the speaker is reset even when nothing else
            // is torn down.
            _callControlService.ChangeSpeaker(SpeakerMode.PhoneSpeaker);
            try
            {
                // When the packet subject is missing or disposed, the suppressor and recorder are
                // left as they are.
                if (_packetSubject == null || _packetSubject.IsDisposed)
                    return;
                // Ends the current encoding subscription before the noise suppressor and recorder
                // are released.
                _encodingDisposable.Disposable = null;
                _nsp?.SetEnabled(false);
                _nsp?.Release();
                _nsp = null;
                _recorder?.Stop();
                _recorder?.Dispose();
                _recorder = null;
            }
            catch (Exception e)
            {
                // Wraps any failure so the caller sees which service failed, keeping the original
                // as the inner exception.
                throw new Exception($"{nameof(AudioRecordingService)} cannot be stopped: {e}", e);
            }
        }

        private IObservable<byte[]> OnSampleRecorded()
        {
            // One buffer is shared by every subscription to the returned observable and reused for
            // each packet.
            var buffer = new short[Constants.AudioPacketDataSize];
            return Observable.Create<byte[]>(o =>
            {
                // Disposing the subscription cancels this token, which ends both read loops.
                var tcs = new CancellationDisposable();
                Task.Run(() =>
                {
                    try
                    {
                        _logger.Log("recording samples");
                        while (!tcs.Token.IsCancellationRequested)
                        {
                            var result = new byte[Constants.AudioPacketDataSize];
                            var recordingOffset = 0;
                            // AudioRecord.Read may return fewer samples than asked for, so reading
                            // continues from the offset until the packet is full.
                            while (recordingOffset < result.Length && !tcs.Token.IsCancellationRequested)
                            {
                                recordingOffset += _recorder.Read(buffer, recordingOffset, buffer.Length - recordingOffset);
                            }
                            for (var i = 0; i < result.Length; i++)
                            {
                                // Each sample is scaled, clamped to the 16-bit range and mu-law
                                // encoded into one byte; for example 20000 × 1 × 2 = 40000 is
                                // clamped to 32767 first.
                                result[i] = MuLawEncoder.MuLawEncode((short)Math.Max(Math.Min((int)(buffer[i] * _volume * VolumeFactor), short.MaxValue), short.MinValue));
                            }
                            // A new byte array is made for each packet, so subscribers can hold on
                            // to it.
                            o.OnNext(result);
                        }
                        _logger.Log("stopped recording samples");
                        o.OnCompleted();
                    }
                    catch (Exception e)
                    {
                        // Any read or encoding error ends the stream with OnError.
                        o.OnError(e);
                    }
                });
                return tcs;
            });
        }
    }
}
