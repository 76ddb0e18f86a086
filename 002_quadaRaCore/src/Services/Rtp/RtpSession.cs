/*
 * Connects an RTP client to video decoding and to audio recording and playback for one session.
 * Init first wires the video stream into the decoder. It then polls every half second until the
 * recording and output services run, so it can hook up audio send and receive, and finally
 * activates the client with the SDP. OnVideoReceivedStateChanged reports whether video arrives.
 * Dispose completes the shared close signal before tearing down the client and the subscriptions.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LanteVio.Protocols.RTP;
using LanteVio.Protocols.SDP;

using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Audio;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Video;
using quadaRa.Core.Utils;
using quadaRa.Core.Extensions;



namespace quadaRa.Core.Services.Rtp
{
    public class RtpSession : Disposer, IRtpSession
    {
        private readonly ILogger _logger;

        private readonly IVideoDecodeService _videoDecodeService;
        private readonly Subject<bool> _onVideoReceivedStateChangedSubject = new Subject<bool>();

        public IObservable<bool> OnVideoReceivedStateChanged =>
            _onVideoReceivedStateChangedSubject?.Distinct();

        private readonly IAudioOutputService _audioOutputService;
        private readonly IAudioRecordingService _audioRecordingService;

        private readonly IRtpClient _rtpClient;

        private bool _isDisposed;

        /// <summary>
        /// Dispose completes this, and every TakeUntil(_onClose) stream ends then.
        /// </summary>
        private readonly TaskObservable _onClose = new TaskObservable();
        /// <summary>
        /// Each new assignment disposes the previous audio subscription, so only the latest attempt
        /// stays active.
        /// </summary>
        private readonly SerialDisposable _sendAudioDisposable;
        private readonly SerialDisposable _receiveAudioDisposable;
        private readonly CompositeDisposable _disposables;

        public int AudioPort => _rtpClient.AudioPort;
        public int VideoPort => _rtpClient.VideoPort;

        public RtpSession(ILogger logger, IVideoDecodeService videoDecodeService, IAudioOutputService audioOutputService,
            IAudioRecordingService audioRecordingService, IRtpClient rtpClient)
        {
            _audioRecordingService = audioRecordingService;
            _audioOutputService = audioOutputService;
            _videoDecodeService = videoDecodeService;
            _logger = logger;

            _rtpClient = rtpClient;

            _disposables = new CompositeDisposable();

            _sendAudioDisposable = new SerialDisposable();
            _receiveAudioDisposable = new SerialDisposable();
        }

        public void Init(SDPPacket sdp, bool hasAudio, uint? audioSyncSource = null, uint? videoSyncSource = null)
        {
            // Handlers are attached before Activate so that no packet pushed once the client is
            // active is missed.
            SetupVideoReceiveHandling();
            SetupAudioSendHandling(hasAudio);
            SetupAudioReceiveHandling(hasAudio);
            _rtpClient.Activate(sdp, hasAudio, audioSyncSource, videoSyncSource);
        }

        private void SetupAudioReceiveHandling(bool hasAudio)
        {
            if (!hasAudio)
                return;

            // StartWith(0) gives an immediate tick. Each tick that finds the output not running
            // hands it a new reader pulling through ReceiveAudio, and the stream completes once
            // IsRunning is true.
            Observable.Interval(TimeSpan.FromSeconds(0.5), MvvmCross.Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .StartWith(0)
                .TakeWhile(_ => !_audioOutputService.IsRunning)
                .Do(_ =>
                    _logger.Log("waiting for Audio Output to Startup", LogLevel.Debug, category: LogCategory.RTPInfo))
                .Subscribe(_ => _audioOutputService.PlayMulawPackets(new AudioReader(_rtpClient.ReceiveAudio)
                    .DependsOn(_receiveAudioDisposable)))
                .DependsOn(_disposables);
        }

        private void SetupAudioSendHandling(bool hasAudio)
        {
            if (!hasAudio)
                return;

            // Subscribes to μ-law packets on the first tick, even when recording already runs,
            // then on each tick every 0.5 s until recording runs; the serial disposable drops the
            // earlier subscription.
            Observable.Interval(TimeSpan.FromSeconds(0.5), MvvmCross.Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler)
                .TakeWhile(tick => tick == 0 || !_audioRecordingService.IsRunning)
                .Do(_ =>
                    _logger.Log("waiting for Audio Recording to Startup", LogLevel.Debug, category: LogCategory.RTPInfo))
                .Subscribe(_ =>
                {
                    // Outgoing μ-law packets go to SendAudio until the session closes. An error is
                    // logged and ends this subscription.
                    _audioRecordingService.OnNewMulawPacket().TakeUntil(_onClose)
                        .Subscribe(_rtpClient.SendAudio,
                            e => _logger.LogException(e, logLevel: LogLevel.Error, category: LogCategory.RTPInfo))
                        .DependsOn(_sendAudioDisposable);
                })
                .DependsOn(_disposables);
        }

        private void SetupVideoReceiveHandling()
        {
            var observable = _rtpClient.OnVideoReceived
                .Do(x =>
                {
                    // Emitted for each packet; the Distinct on the public property suppresses
                    // repeats.
                    _onVideoReceivedStateChangedSubject.OnNext(true);
                })
                .DoError(e =>
                {
                    _onVideoReceivedStateChangedSubject?.OnNext(false);
                });
            // Catch(observable) resubscribes once to the same stream after a first error, and
            // TakeUntil stops decoding input on Dispose.
            _videoDecodeService.DecodeH264Packets(observable
                    .Catch(observable)
                    .TakeUntil(_onClose)
                    .Schedule(CreateOn.NewThread, NextOn.NewThread))
                .DependsOn(this, "video receive handling");
        }

        public uint? TryGetSyncSource(SDPPacket sdp, SDPPacket.MediaAttribute.Media mediaTyp)
        {
            // Takes the first media entry of the requested type and its first sync source. A
            // missing entry or an empty list yields a default pair, which maps to null.
            var ssrcList = sdp.MediaAttributes.Where(x => x.MediaType == mediaTyp)
                .Select(x => x.GetSyncSource().FirstOrDefault()).FirstOrDefault();

            if (!ssrcList.Equals(default(System.Collections.Generic.KeyValuePair<uint, string>)))
                return ssrcList.Key;

            return null;
        }



        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The flag is set first so that a call made during teardown returns at once.
            _isDisposed = true;
            // The close signal ends first, which stops video decoding input and audio sending
            // before the client's sockets are closed.
            _onClose.Complete();

            _rtpClient.Dispose();

            _disposables.Dispose();

            _sendAudioDisposable?.Dispose();
            _receiveAudioDisposable?.Dispose();
        }
    }
}
