/*
 * Builds a buffered RTP receiver from a UDP client, payload type and packet size.
 */
using System.Net.Sockets;
using quadaRa.Core.Services.Rtp;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Delegates
{
    public delegate IBufferedRtpReceiver BufferedRtpReceiverFactory(UdpClient udpClient, RTPPacket.PayloadType payloadType, int packetSize);
}
