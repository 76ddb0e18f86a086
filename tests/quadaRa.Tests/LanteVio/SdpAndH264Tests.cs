/*
 * Checks that the SDP parser reads a door call offer (connection address, PCMU audio port, H.264
 * payload type, video port, SSRC) and prints it back unchanged, and that the H.264 depacketizer
 * rebuilds NAL units from RTP payloads. Packet builds version-2 RTP packets with payload type 99,
 * the same as the offer's video payload type.
 */
using System.Linq;
using System.Net;
using LanteVio.Protocols.RTP;
using LanteVio.Protocols.SDP;
using LanteVio.SIP.Codecs.H264;
using Xunit;

namespace quadaRa.Tests.LanteVio
{
    public class SdpAndH264Tests
    {
        /// <summary>A door call offer: PCMU audio with its SSRC and H.264 video, as the gateway sends it.</summary>
        internal const string Offer = "v=0\r\no=sip 1247 1247 IN IP4 127.0.0.1\r\ns=Talk\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n"
            + "m=audio 7078 RTP/AVP 0 101\r\na=rtpmap:0 PCMU/8000\r\na=rtpmap:101 telephone-event/8000\r\na=ssrc:305419896 cname:door\r\na=sendrecv\r\n"
            + "m=video 5550 RTP/AVP 99\r\na=rtpmap:99 H264/90000\r\na=sendonly\r\n";

        [Fact]
        public void OfferParsesAnswersTheLookUpsAndPrintsBack()
        {
            var sdp = SDPPacket.Parse(Offer);

            Assert.Equal(IPAddress.Loopback, sdp.FindIPAddress());
            Assert.Equal(7078, sdp.FindULawAudioPort());
            Assert.Equal(99, sdp.FindH264PayloadType().Single().Key);
            Assert.Equal(5550, sdp.FindVideoPort(99));
            Assert.Equal(305419896u, sdp.MediaAttributes[0].GetSyncSource().First().Key);
            // The parsed packet prints back equal to the input, so line order and CRLF endings
            // survive the round trip.
            Assert.Equal(Offer, sdp.ToString());
            // The early-media offer (Constants.EarlyMediaString) has video only.
            Assert.Equal(-1, SDPPacket.Parse("v=0\r\no=sip 1247 1247 IN IP4 127.0.0.1\r\ns=Talk\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=video 5550 RTP/AVP 99\r\na=rtpmap:99 H264/90000\r\na=sendonly\r\n").FindULawAudioPort());
        }

        private static RTPPacket Packet(ushort sequenceNumber, params byte[] data)
        {
            return new RTPPacket { Version = 2, Payload = (RTPPacket.PayloadType)99, SequenceNumber = sequenceNumber, Data = data };
        }

        [Fact]
        public void DepacketizerJoinsFuAFragmentsAndSplitsStapA()
        {
            var depacketizer = new H264Depacketizer(32);

            // An IDR slice (header 0x65) in three FU-A fragments: start, middle, end.
            Assert.Empty(depacketizer.Process(Packet(10, 0x7C, 0x85, 1, 2)));
            Assert.Empty(depacketizer.Process(Packet(11, 0x7C, 0x05, 3, 4)));
            // The rebuilt header takes its F and NRI bits from the FU indicator 0x7C (0x60) and
            // its type from the FU header's low five bits (5), giving 0x60 | 5 = 0x65; the start
            // bit 0x80 opens the unit and the end bit 0x40 closes it.
            var slice = Assert.Single(depacketizer.Process(Packet(12, 0x7C, 0x45, 5, 6)));
            Assert.Equal(new byte[] { 0x65, 1, 2, 3, 4, 5, 6 }, slice.Value);

            // SPS and PPS aggregated in one STAP-A.
            var units = depacketizer.Process(Packet(13, 0x78, 0, 3, 0x67, 0x42, 0x00, 0, 2, 0x68, 0xCE)).ToList();
            // 0x78 is STAP-A (type 24), and each unit follows a two-byte length: 0,3 gives 0x67
            // 0x42 0x00 (type 7, SPS), then 0,2 gives 0x68 0xCE (type 8, PPS).
            Assert.Equal(new[] { H264Parse.NalUnitTypes.NALTypeSPS, H264Parse.NalUnitTypes.NALTypePPS }, units.Select(x => x.Key));
            Assert.Equal(new byte[] { 0x68, 0xCE }, units[1].Value);

            // A fragmented unit that lost its middle packet is dropped.
            Assert.Empty(depacketizer.Process(Packet(20, 0x7C, 0x85, 1)));
            // Sequence numbers 20 then 22 skip 21, so this end fragment yields no unit.
            Assert.Empty(depacketizer.Process(Packet(22, 0x7C, 0x45, 3)));
        }
    }
}
