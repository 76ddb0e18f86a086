/*
 * Sets up RTP audio and video for a session described by SDP. The constructor binds two IPv4 UDP
 * sockets, and AudioPort and VideoPort expose their ports. Activate then points senders at the
 * SDP's endpoints and starts receivers on those same sockets. Video packets go out through
 * OnVideoReceived, audio is buffered and pulled with ReceiveAudio, and SendAudio forwards outgoing
 * payloads. Empty packets go to the remote video endpoint while no video arrives, and Dispose ends
 * the subscriptions and closes both sockets.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using quadaRa.Core.Delegates;
using LanteVio.Protocols.SDP;

using quadaRa.Core.Services.Logger;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Utils;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Linq;
using LanteVio.Protocols.RTP;
using quadaRa.Core.Extensions;

namespace quadaRa.Core.Services.Rtp
{
    public class RtpClient : IRtpClient
    {
        public const int H264_PAYLOAD_TYPE = 99;

        private readonly ILogger _logger;
        /// <summary>
        /// A Subject does not replay, so only subscribers attached before Activate see the first
        /// packets.
        /// </summary>
        private readonly Subject<RTPPacket> _onVideoReceivedSubject = new Subject<RTPPacket>();

        private IRtpReceiver _videoReceiver;
        private IRtpSender _videoSender;
        private IBufferedRtpReceiver _audioReceiver;
        private IRtpSender _audioSender;

        private UdpClient _audioUdpClient;
        private UdpClient _videoUdpClient;

        private CompositeDisposable _receiveDisposable;
        /// <summary>
        /// Holds only the 100 ms empty-packet loop, which the first received video packet or
        /// Dispose disposes.
        /// </summary>
        private CompositeDisposable _videoSendDisposable;

        private bool _isDisposed;

        public int AudioPort { get; }
        public int VideoPort { get; }

        public IObservable<RTPPacket> OnVideoReceived => _onVideoReceivedSubject;

        public RtpClient()
        {
            _logger = MvvmCross.Mvx.IoCProvider.Resolve<ILogger>();

            // Port 0 lets the OS choose a free port, and the port is read back from the bound
            // socket.
            _audioUdpClient = new UdpClient(0, AddressFamily.InterNetwork);
            AudioPort = ((IPEndPoint)_audioUdpClient.Client.LocalEndPoint).Port;

            _videoUdpClient = new UdpClient(0, AddressFamily.InterNetwork);
            VideoPort = ((IPEndPoint)_videoUdpClient.Client.LocalEndPoint).Port;

            _receiveDisposable = new CompositeDisposable();
            _videoSendDisposable = new CompositeDisposable();
        }

        /// <summary>
        /// Audio is set up before video. A second call replaces both senders and adds another set
        /// of video subscriptions, but the audio receiver is only created once.
        /// </summary>
        public void Activate(SDPPacket sdp, bool hasAudio, uint? audioSyncSource = null, uint? videoSyncSource = null)
        {
            InitAudioRTP(sdp, hasAudio, audioSyncSource);
            InitVideoRTP(sdp, videoSyncSource);
        }

        public void Dispose()
        {
            // Exceptions while closing are only logged, so the flag is set and a second call
            // returns at once.
            if (_isDisposed)
                return;

            try
            {
                _receiveDisposable.Dispose();
                _videoSendDisposable?.Dispose();
                _audioUdpClient?.Close();
                _audioUdpClient?.Dispose();
                _videoUdpClient?.Close();
                _videoUdpClient?.Dispose();
            }
            catch (Exception e)
            {
                _logger.Log($"RtpClient failed to dispose: {e.Message}", LogLevel.Info, category: LogCategory.RTPInfo);
            }

            _logger.Log("Disposed RtpClient", LogLevel.Info, category: LogCategory.RTPInfo);

            _isDisposed = true;
        }

        public void SendAudio(byte[] data)
        {
            // Does nothing until Activate has created an audio sender, for example when the
            // session has no audio.
            _audioSender?.Send(data);
        }

        private void InitAudioRTP(SDPPacket sdp, bool hasAudio, uint? audioSyncSource)
        {
            if (!hasAudio)
                return;

            var audioEndPoint = new IPEndPoint(sdp.FindIPAddress(), sdp.FindULawAudioPort());

            // With a known SSRC the sync-source factory builds the sender so outgoing packets
            // carry that identifier; otherwise the plain factory is used.
            if (audioSyncSource.HasValue)
            {
                _audioSender =
                    MvvmCross.Mvx.IoCProvider.Resolve<RtpSyncSrcSenderFactory>()(_audioUdpClient, audioEndPoint,
                        RTPPacket.PayloadType.PCMU_8000kbit, audioSyncSource.Value);
            }
            else
            {
                _audioSender =
                    MvvmCross.Mvx.IoCProvider.Resolve<RtpSenderFactory>()(_audioUdpClient, audioEndPoint, RTPPacket.PayloadType.PCMU_8000kbit);
            }


            //Audio Receive all 20ms packet Size 160 Byte
            //Size Calc: MulawMono8000Hz,  20ms => 8000//*1s*/ /50/*20ms*/) =160
            if (_audioReceiver == null)
            {
                // Initiate Audio Receive Udp Client
                _audioReceiver = MvvmCross.Mvx.IoCProvider.Resolve<BufferedRtpReceiverFactory>()(_audioUdpClient, RTPPacket.PayloadType.PCMU_8000kbit,
                    Constants.AudioPacketDataSize);

                _audioReceiver.Start().Subscribe().DependsOn(_receiveDisposable);
            }
        }

        private void InitVideoRTP(SDPPacket sdp, uint? videoSyncSource)
        {
            var h264PayloadType = sdp.FindH264PayloadType();
            // Uses the first H.264 mapping in the SDP. With none, it falls back to 99 for both the
            // send payload type and the video port lookup.
            int payloadType = h264PayloadType.Any() ? h264PayloadType.First().Key : H264_PAYLOAD_TYPE;
            var videoEndPoint = new IPEndPoint(sdp.FindIPAddress(), sdp.FindVideoPort(payloadType));

            // The receiver gets a fixed library payload type, independent of the negotiated type
            // used for sending.
            _videoReceiver = MvvmCross.Mvx.IoCProvider.Resolve<RtpReceiverFactory>()(_videoUdpClient, RTPPacket.PayloadType.Dynamic_FEC_2013);

            if (videoSyncSource.HasValue)
            {
                _videoSender = MvvmCross.Mvx.IoCProvider.Resolve<RtpSyncSrcSenderFactory>()(_videoUdpClient, videoEndPoint,
                        (RTPPacket.PayloadType)(byte)payloadType, videoSyncSource.Value);

                // Every 100 ms an empty RTP packet goes to the remote video endpoint. Send
                // failures are swallowed so the loop keeps running until the first video packet
                // disposes it.
                Observable.Interval(TimeSpan.FromMilliseconds(100))
                    .Schedule(CreateOn.NewThread)
                    .Schedule(NextOn.NewThread)
                    .Subscribe(
                        x =>
                            {
                                {
                                    try
                                    {
                                        _videoSender.Send(new byte[0]);
                                    }
                                    catch
                                    {
                                        // ignored
                                    }
                                }
                            },
                        err =>
                            {
                                _logger.LogException(err, logLevel: LogLevel.Error, category: LogCategory.RTPInfo);
                            }).DependsOn(_videoSendDisposable);
            }
            else
            {
                _videoSender = MvvmCross.Mvx.IoCProvider.Resolve<RtpSenderFactory>()(_videoUdpClient, videoEndPoint,
                    (RTPPacket.PayloadType)(byte)payloadType);
            }

            // Publish().RefCount() shares one receive loop between the forwarding subscription and
            // the timeout watcher below.
            var observable = _videoReceiver.StartReceive().Publish().RefCount();

            observable.Subscribe(x =>
            {
                // The first packet stops the empty-packet loop; on later packets the container is
                // already disposed.
                _videoSendDisposable?.Dispose();
                _onVideoReceivedSubject?.OnNext(x);
            }).DependsOn(_receiveDisposable);

            // Passes no values on. After each second without a packet, Timeout errors, an empty
            // packet is sent to the video endpoint and Retry resubscribes, so this repeats for
            // every silent second.
            observable.Timeout(TimeSpan.FromSeconds(1))
                .Where(_ => false)
                .DoError(_ => _videoSender.Send(new byte[0]))
                .Retry()
                .Subscribe().DependsOn(_receiveDisposable);
            ;
        }

        public byte[] ReceiveAudio()
        {
            // Returns null before audio was activated. Otherwise it returns whatever Dequeue set
            // and ignores the success flag.
            if (_audioReceiver == null)
                return null;

            _audioReceiver.Dequeue(out var data);
            return data;
        }
    }
}
