/*
 * Feeds H264SampleBuilder four hand-built RTP packets through EnqueueData, then drains it with
 * repeated ProcessData calls. It checks that exactly one sample results, holding the parameter
 * sets behind four-byte start codes and the reassembled slice behind a three-byte one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using LanteVio.Protocols.RTP;
using quadaRa.Core.Services.Video;
using Xunit;

namespace quadaRa.Tests.Core
{
    [Collection("Core")]
    public class H264SampleBuilderTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1F };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x3C, 0x80 };

        private static RTPPacket Packet(ushort sequenceNumber, params byte[] data)
        {
            return new RTPPacket { SequenceNumber = sequenceNumber, Payload = (RTPPacket.PayloadType)99, Data = data };
        }

        [Fact]
        public void SpsPpsAndAFragmentedSliceMakeOneSample()
        {
            CoreTestSetup.Register();
            var spsSeen = new List<byte[]>();
            var ppsSeen = new List<byte[]>();
            // The PPS list is passed first and the SPS list second. Each must end up holding the
            // one set that the sample carries.
            var builder = new H264SampleBuilder(Observer.Create<byte[]>(ppsSeen.Add), Observer.Create<byte[]>(spsSeen.Add));

            // STAP-A with SPS and PPS, an IDR slice in two FU-A fragments, then the next slice.
            builder.EnqueueData(Packet(1, new byte[] { 0x78, 0, 4 }.Concat(Sps).Concat(new byte[] { 0, 4 }).Concat(Pps).ToArray()));
            builder.EnqueueData(Packet(2, 0x7C, 0x85, 0xB8, 0x10));
            builder.EnqueueData(Packet(3, 0x7C, 0x45, 0x20, 0x30));
            builder.EnqueueData(Packet(4, 0x41, 0x9A, 0x02));

            var samples = Enumerable.Range(0, 6).SelectMany(_ => builder.ProcessData()).ToList();

            var sample = Assert.Single(samples);
            Assert.Equal(new byte[] { 0, 0, 0, 1 }.Concat(Sps), sample.SequenceParameterSet);
            Assert.Equal(new byte[] { 0, 0, 0, 1 }.Concat(Pps), sample.PictureParameterSet);
            // 0x65 is rebuilt from the top three bits of the FU indicator 0x7C and the type 5 in
            // the low bits of the FU header 0x85. The payloads of both fragments follow, with
            // their FU bytes dropped.
            Assert.Equal(new byte[] { 0, 0, 1, 0x65, 0xB8, 0x10, 0x20, 0x30 }, sample.Data);
            Assert.Equal(NalUnitStart._00_00_01, sample.Start);
            Assert.Equal(sample.SequenceParameterSet, Assert.Single(spsSeen));
            Assert.Equal(sample.PictureParameterSet, Assert.Single(ppsSeen));
        }
    }
}
