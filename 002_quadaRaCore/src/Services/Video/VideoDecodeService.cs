/*
 * Turns received RTP packets into H.264 frame bytes. DecodeH264Packets reorders packets in a
 * jitter buffer and pushes them into _rawDataSubject. OnNewSample parses that stream with an
 * H264SampleBuilder and emits the slice bytes of each complete sample, while SPS and PPS units go
 * out on their own subjects. A Subject keeps no values, so packets pushed before anything
 * subscribes to OnNewSample never reach the parser.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using MvvmCross;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Services.Settings;
using LanteVio.Media;
using LanteVio.Protocols.RTP;
using quadaRa.Core.Utils;
using System.Reactive.Linq;
using LanteVio.SIP.Codecs.H264;
using LogCategory = quadaRa.Core.Models.Logger.LogCategory;

namespace quadaRa.Core.Services.Video
{
    public class VideoDecodeService : IVideoDecodeService
    {
        private readonly ILogger _logger;
        private readonly ISettingsService _settingsService;

        private readonly StaticJitterBuffer<RTPPacket> _jitterBuffer =
            new StaticJitterBuffer<RTPPacket>(0, 16, 10, false);

        private readonly Subject<RTPPacket> _rawDataSubject = new Subject<RTPPacket>();
        private readonly Subject<byte[]> _onPPS = new Subject<byte[]>();
        private readonly Subject<byte[]> _onSPS = new Subject<byte[]>();

        private IObservable<byte[]>? _processingObservable;
        private IDisposable? _receiveSubscription;

        public IObservable<byte[]> PPS => _onPPS;
        public IObservable<byte[]> SPS => _onSPS;
        public IObservable<Unit> FrameDecoded => OnNewSample().AsUnit();

        public VideoDecodeService(ILogger logger, ISettingsService settingsService)
        {
            _logger = logger;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Puts the packets into the jitter buffer by sequence number and passes them on in that
        /// order; a missing packet is skipped once the buffer is full.
        /// </summary>
        public IDisposable DecodeH264Packets(IObservable<RTPPacket> onDataReceived)
        {
            return onDataReceived.Subscribe(packet =>
            {
                // The lock keeps Put and the draining Get loop from interleaving when packets
                // arrive on several threads.
                lock (_jitterBuffer)
                {
                    _jitterBuffer.Put(packet, packet.SequenceNumber);
                    while (_jitterBuffer.HasData && _jitterBuffer.Get(out var ordered))
                    {
                        _rawDataSubject.OnNext(ordered);
                    }
                }
            }, e => _logger.LogException(e, category: LogCategory.Video));
        }

        public IObservable<byte[]> OnNewSample()
        {
            // Built once and cached. Publish with RefCount runs a single parse, and so a single
            // builder, shared by all subscribers; it starts with the first subscriber and stops
            // after the last one leaves.
            return _processingObservable ??= ParsePackets(_rawDataSubject)
                .Schedule(NextOn.NewThread)
                .Publish()
                .RefCount();
        }

        private IObservable<byte[]> ParsePackets(IObservable<RTPPacket> raw)
        {
            return Observable.Create<byte[]>(o =>
            {
                // Each subscription to the created observable gets a new builder, so every
                // connection starts with an empty buffer and no parameter sets.
                var naluBuilder = new H264SampleBuilder(_onPPS, _onSPS);

                return raw
                    .Do(naluBuilder.EnqueueData)
                    .Schedule(NextOn.NewThread)
                    .Subscribe(_ =>
                    {
                        // Runs once per packet and may yield zero or more samples; only each
                        // sample's slice data, start code included, is emitted.
                        foreach (var sample in naluBuilder.ProcessData())
                        {
                            o.OnNext(sample.Data);
                        }
                    });
            }).Schedule(CreateOn.NewThread);
        }
    }
}
