/*
 * Builds an RTP receiver from a UDP client and payload type.
 */
using System.Net.Sockets;
using quadaRa.Core.Services.Rtp;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Delegates
{
    public delegate IRtpReceiver RtpReceiverFactory(UdpClient udpClient, RTPPacket.PayloadType payloadType);
}
