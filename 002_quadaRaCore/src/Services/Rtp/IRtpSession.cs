using System;
using LanteVio.Protocols.RTP;
using LanteVio.Protocols.SDP;

namespace quadaRa.Core.Services.Rtp
{
    /// <summary>
    /// Call Init before the ports are used.
    /// </summary>
    public interface IRtpSession: IDisposable
    {
        void Init(SDPPacket sdp, bool hasAudio, uint? audioSyncSource = null, uint? videoSyncSource = null);

        /// <summary>
        /// Returns null when the SDP has no sync source for that media type.
        /// </summary>
        uint? TryGetSyncSource(SDPPacket sdp, SDPPacket.MediaAttribute.Media mediaTyp);
        
        int AudioPort { get; }
        int VideoPort { get; }

        /// <summary>
        /// This is used by the <see cref="RtpSession"/> to determine independent of the <see cref="ALawRtpSender"/> if the receiving tasks are running.
        /// The <see cref="ALawRtpSender"/> subscribes to it and sends audio only when data is sent and the receiving tasks are running.
        /// </summary>
        /// <returns>Returns true if the RTP session is running</returns>
        IObservable<bool> OnVideoReceivedStateChanged { get; }
    }
}
