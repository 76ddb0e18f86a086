/*
 * Thin wrapper over the library's RTP sender, bound to one UDP socket, one remote endpoint and one
 * payload type.
 */
using System.Net;
using System.Net.Sockets;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Services.Rtp
{
    public class RtpSender : IRtpSender
    {
        private readonly LanteVio.Protocols.RTP.RtpSender _rtpSender;

        public RtpSender(UdpClient client, IPEndPoint endPoint, RTPPacket.PayloadType payloadType, uint synchronizingSource)
        {
            _rtpSender = new LanteVio.Protocols.RTP.RtpSender(client, endPoint, payloadType, synchronizingSource);
        }

        public RtpSender(UdpClient client, IPEndPoint endPoint, RTPPacket.PayloadType payloadType)
        {
            // Passes null for the synchronizing source and leaves the choice to the library.
            _rtpSender = new LanteVio.Protocols.RTP.RtpSender(client, endPoint, payloadType, null);
        }

        public void Send(byte[] data)
        {
            _rtpSender.Send(data);
        }

    }
}
