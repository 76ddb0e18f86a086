/*
 * Wraps the library's H.264 depacketizer behind IH264Depacketizer. Each wrapper creates one inner
 * instance, which receives every RTP packet passed to Process and returns pairs of NAL unit type
 * and bytes.
 */
using System.Collections.Generic;
using LanteVio.Protocols.RTP;
using LanteVio.SIP.Codecs.H264;

namespace quadaRa.Core.Services.Video
{
    public class H264Depacketizer : IH264Depacketizer
    {
        private LanteVio.SIP.Codecs.H264.H264Depacketizer _depacketizer;

        public H264Depacketizer()
        {
            _depacketizer = new LanteVio.SIP.Codecs.H264.H264Depacketizer(32);
        }
        
        public IEnumerable<KeyValuePair<H264Parse.NalUnitTypes, byte[]>> Process(RTPPacket packet)
        {
            return _depacketizer.Process(packet);
        }
    }
}
