/*
 * Receives RTP packets from a UDP socket on a background task, drops empty or wrongly sized
 * payloads, and stores each payload in a jitter buffer under an index derived from its RTP
 * timestamp. Start runs the receive loop, and callers then pull buffered payloads through Dequeue.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using LanteVio.Media;

namespace LanteVio.Protocols.RTP
{
    public class BufferedRtpReceiver
    {
        private readonly RtpReceiver _Receiver;
        private readonly IJitterBuffer<byte[]> _JitterBuffer;
        private readonly int _PacketSize;
        private readonly bool _IgnorePacketSize;

        /// <summary>
        /// packetSize is checked only when ignorePacketSize is false; the other parameters go
        /// straight to the jitter buffer.
        /// </summary>
        public BufferedRtpReceiver(UdpClient client, RTPPacket.PayloadType payloadType, int packetSize, int packetDelay = 3, int maxPackets = 128, int maxMissedBeforeRecalibration = 10, bool ignorePacketSize = true)
        {
            _PacketSize = packetSize;
            _IgnorePacketSize = ignorePacketSize;
            _Receiver = new RtpReceiver(client, payloadType);
            _JitterBuffer = new StaticJitterBuffer<byte[]>(packetDelay, maxPackets, maxMissedBeforeRecalibration, false);
        }

        public Task Start()
        {
            return Task.Run(async () =>
            {
                while (true)
                {
                    RTPPacket packet = null;
                    try
                    {
                        packet = await _Receiver.ReceiveAsync();
                    } catch(ObjectDisposedException)
                    {
                        // Disposing the UdpClient ends the loop and completes the task.
                        break;
                    } catch(ArgumentException)
                    {
                        // Skips malformed datagrams; this also catches FromByte's
                        // ArgumentOutOfRangeException for datagrams under 12 bytes, since it
                        // derives from ArgumentException.
                        continue;
                    }

                    if (packet == null)
                    {
                        return;
                    }

                    if (packet.Data == null || packet.Data.Length == 0)
                    {
                        continue;
                    }

                    if(!_IgnorePacketSize)
                    {
                        if (packet.Data.Length != _PacketSize)
                        {
                            continue;
                        }
                    }

                    // The index is the timestamp divided by the payload length, which counts
                    // packets when the sender advances the timestamp by payload bytes, as
                    // RtpSender does: a 160-byte payload with timestamp 4800 lands at index 30.
                    _JitterBuffer.Put(packet.Data, (long)packet.TimeStamp / packet.Data.Length);
                }
            });
        }

        public bool Dequeue(out byte[] data)
        {
            return _JitterBuffer.Get(out data);
        }
    }
}
