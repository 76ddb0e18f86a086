/*
 * Builds an RTP client from SDP, an audio flag and optional sync sources.
 */
using quadaRa.Core.Services.Rtp;
using LanteVio.Protocols.SDP;

namespace quadaRa.Core.Delegates
{
    public delegate IRtpClient RtpClientFactory(SDPPacket sdp, bool hasAudio, uint? audioSyncSource, uint? videoSyncSource);
}
