/*
 * Declares turning one RTP packet into a sequence of H.264 NAL unit payloads, each paired with its
 * unit type.
 */
using System.Collections.Generic;
using LanteVio.Protocols.RTP;
using LanteVio.SIP.Codecs.H264;

namespace quadaRa.Core.Services.Video
{
    public interface IH264Depacketizer
    {
        IEnumerable<KeyValuePair<H264Parse.NalUnitTypes, byte[]>> Process(RTPPacket packet);
    }
}
