/*
 * Wraps the library's buffered RTP receiver behind IBufferedRtpReceiver. The constructor builds it
 * on the caller's UdpClient, Start exposes its receive task as an observable, and Dequeue pulls
 * buffered payloads.
 */
using System;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Services.Rtp
{
    public class BufferedRtpReceiver : IBufferedRtpReceiver
    {
        private readonly LanteVio.Protocols.RTP.BufferedRtpReceiver _bufferedRtpReceiver;

        public BufferedRtpReceiver(UdpClient client, RTPPacket.PayloadType payloadType, int packetSize, int packetDelay = 3, int maxPackets = 128)
        {
            _bufferedRtpReceiver = new LanteVio.Protocols.RTP.BufferedRtpReceiver(
                client,
                payloadType,
                packetSize,
                packetDelay,
                maxPackets,
                10,
                true);
        }

        /// <summary>
        /// ToObservable yields one Unit and completes when the task finishes, or errors if the task
        /// faults.
        /// </summary>
        public IObservable<Unit> Start() =>
            _bufferedRtpReceiver.Start().ToObservable();

        public bool Dequeue(out byte[] data) => _bufferedRtpReceiver.Dequeue(out data);

    }
}
