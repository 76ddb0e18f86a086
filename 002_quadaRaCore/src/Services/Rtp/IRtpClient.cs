/*
 * Declares an RTP media client. Activate configures it from an SDP packet with optional sync
 * sources; audio is sent and received as byte arrays, and video arrives as RTP packets on an
 * observable.
 */
using System;
using LanteVio.Protocols.RTP;
using LanteVio.Protocols.SDP;

namespace quadaRa.Core.Services.Rtp
{
    public interface IRtpClient: IDisposable
    {
        IObservable<RTPPacket> OnVideoReceived { get; }
        int AudioPort { get; }
        int VideoPort { get; }
        void Activate(SDPPacket sdp, bool hasAudio, uint? audioSyncSource = null, uint? videoSyncSource = null);
        void SendAudio(byte[] data);
        byte[] ReceiveAudio();
    }
}
