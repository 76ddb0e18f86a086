/*
 * Builds an RTP sender for a UDP client, remote endpoint and payload type.
 */
using System.Net;
using System.Net.Sockets;
using quadaRa.Core.Services.Rtp;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Delegates
{
    public delegate IRtpSender RtpSenderFactory(UdpClient client, IPEndPoint endPoint, RTPPacket.PayloadType payloadType);
}
