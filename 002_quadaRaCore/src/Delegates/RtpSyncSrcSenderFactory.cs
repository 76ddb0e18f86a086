/*
 * Builds an RTP sender like RtpSenderFactory but with an explicit synchronizing source identifier.
 */
using System.Net;
using System.Net.Sockets;
using quadaRa.Core.Services.Rtp;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Delegates
{
    public delegate IRtpSender RtpSyncSrcSenderFactory(UdpClient client, IPEndPoint endPoint,
        RTPPacket.PayloadType payloadType, uint synchronizingSource);
}
