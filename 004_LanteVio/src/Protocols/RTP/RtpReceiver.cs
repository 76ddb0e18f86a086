/*
 * Wraps a UdpClient and turns each received datagram into an RTPPacket with RTPPacket.FromByte,
 * either blocking, awaited, or in a background loop that hands each packet to a callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LanteVio.Protocols.RTP
{
    public class RtpReceiver
    {
        private readonly UdpClient _Client;

        public RtpReceiver(UdpClient client, RTPPacket.PayloadType payloadType)
        {
            _Client = client;
        }

        public delegate void OnReceiveDelegate(RTPPacket packet);
        /// <summary>
        /// The loop stops when ReceiveAsync yields null; an exception from the socket or from
        /// FromByte ends the loop and faults the returned task.
        /// </summary>
        public Task StartReceive(OnReceiveDelegate onPacket)
        {
            if(onPacket == null)
            {
                throw new ArgumentNullException(nameof(onPacket));
            }

            return Task.Run(async () =>
            {
                while (true)
                {
                    RTPPacket packet = await ReceiveAsync().ConfigureAwait(false);
                    if(packet == null)
                    {
                        return;
                    }

                    onPacket(packet);
                }
            });
        }

        public RTPPacket Receive()
        {
            // Receive fills this endpoint with the sender's address, and it is then dropped.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
            return RTPPacket.FromByte(_Client.Receive(ref endPoint));
        }

        public async Task<RTPPacket> ReceiveAsync()
        {
            return RTPPacket.FromByte((await _Client.ReceiveAsync()).Buffer);
        }
    }
}
