/*
 * Models an RTP packet and converts it to and from bytes: the 12-byte fixed header, an optional
 * CSRC list and the payload, with every multi-byte field in big-endian order. ToByte and FromByte
 * serialize and parse the whole packet. The static GetSynchronizingSource and GetPayloadType
 * overloads read one field straight from a raw buffer or array segment, after CheckHeader confirms
 * at least 12 bytes and version 2. GetSampleRate and GetChannels map payload types to audio format
 * figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanteVio.Protocols.RTP
{
    public class RTPPacket
    {
        /// <summary>
        /// Payload type numbers carried in the 7-bit PT field; PCMU_8000kbit has the same value as
        /// PCMU, so both names mean 0.
        /// </summary>
        public enum PayloadType : byte
        {
            PCMU = 0,
            GSM = 3,
            G723 = 4,
            DVI4_8K = 5,
            DVI4_16K = 6,
            LPC = 7,
            PCMA = 8,
            G722 = 9,
            L16Stereo = 10,
            L16Mono = 11,
            QCELP = 12,
            CN = 13,
            MPA = 14,
            G728 = 15,
            DVI4_11k25 = 16,
            DVI4_22K50 = 17,
            G729 = 18,

            CELB = 25,
            JPEG = 26,
            H261 = 31,
            MPV = 32,
            H263 = 34,

            PCMU_8000kbit = PCMU,
            Dynamic_FEC_2013 = 127
        }

        public byte Version { get; set; }
        public bool Padding { get; set; }
        public List<uint> ContributingSources { get; set; }
        public bool Marker { get; set; }
        public PayloadType Payload { get; set; }
        public uint TimeStamp { get; set; }
        public uint SynchronizingSource { get; set; }
        public ushort SequenceNumber { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// Types outside the switch, such as the video types and Dynamic_FEC_2013, return 0.
        /// </summary>
        public static int GetSampleRate(PayloadType payloadType)
        {
            switch (payloadType)
            {
                case PayloadType.PCMU:
                case PayloadType.PCMA:
                case PayloadType.GSM:
                case PayloadType.G723:
                case PayloadType.DVI4_8K:
                case PayloadType.G722:
                case PayloadType.LPC:
                case PayloadType.QCELP:
                case PayloadType.CN:
                case PayloadType.G728:
                case PayloadType.G729:
                    return 8000;
                case PayloadType.DVI4_16K:
                    return 16000;
                case PayloadType.L16Stereo:
                case PayloadType.L16Mono:
                    return 44100;
                case PayloadType.MPA:
                    return 90000;
                case PayloadType.DVI4_11k25:
                    return 11025;
                case PayloadType.DVI4_22K50:
                    return 22050;
            }

            return 0;
        }

        /// <summary>
        /// Only L16Stereo reports 2 channels; unlisted types give 0.
        /// </summary>
        public static int GetChannels(PayloadType payloadType)
        {
            switch (payloadType)
            {
                case PayloadType.PCMU:
                case PayloadType.GSM:
                case PayloadType.G723:
                case PayloadType.DVI4_8K:
                case PayloadType.DVI4_16K:
                case PayloadType.LPC:
                case PayloadType.PCMA:
                case PayloadType.G722:
                case PayloadType.L16Mono:
                case PayloadType.QCELP:
                case PayloadType.CN:
                case PayloadType.MPA:
                case PayloadType.G728:
                case PayloadType.DVI4_11k25:
                case PayloadType.DVI4_22K50:
                case PayloadType.G729:
                    return 1;
                case PayloadType.L16Stereo:
                    return 2;
            }

            return 0;
        }

        /// <summary>
        /// A null CSRC list or null Data counts as empty, so a packet with neither serializes to
        /// exactly 12 bytes.
        /// </summary>
        public byte[] ToByte()
        {
            int c = ContributingSources == null ? 0 : ContributingSources.Count;
            int d = Data == null ? 0 : Data.Length;

            // The size is the header plus 4 bytes per CSRC plus the payload; for example, 2 CSRCs
            // and 160 payload bytes give 12 + 8 + 160 = 180.
            var buffer = new byte[12 + c * 4 + d];

            // Byte 0 packs the version in bits 7-6, padding in bit 5 and the CSRC count, masked to
            // 4 bits, in bits 3-0.
            buffer[0] = (byte)(((Version & 0x3) << 6));
            buffer[0] |= (byte)(Padding ? 32 : 0);
            buffer[0] |= (byte)(Padding ? 32 : 0);
            buffer[0] |= (byte)(c & 0xF);

            // Byte 1 holds the marker in the top bit and the payload type in the low 7 bits.
            buffer[1] = (byte)((byte)Payload & 0x7F);
            buffer[1] |= (byte)(Marker ? 0x80 : 0);

            buffer[2] = (byte)((SequenceNumber) >> 8);
            buffer[3] = (byte)(SequenceNumber);

            buffer[4] = (byte)(TimeStamp >> 24);
            buffer[5] = (byte)(TimeStamp >> 16);
            buffer[6] = (byte)(TimeStamp >> 8);
            buffer[7] = (byte)(TimeStamp);

            buffer[8] = (byte)(SynchronizingSource >> 24);
            buffer[9] = (byte)(SynchronizingSource >> 16);
            buffer[10] = (byte)(SynchronizingSource >> 8);
            buffer[11] = (byte)(SynchronizingSource);

            // p is the write position after the fixed header; each CSRC advances it by 4, so the
            // payload starts at 12 + 4 * c.
            int p = 12;

            for (int i = 0; i < c; ++i)
            {
                buffer[p+0] = (byte)(ContributingSources[i] >> 24);
                buffer[p+1] = (byte)(ContributingSources[i] >> 16);
                buffer[p+2] = (byte)(ContributingSources[i] >> 8);
                buffer[p+3] = (byte)(ContributingSources[i]);
                p += 4;
            }

            if (d != 0)
            {
                Buffer.BlockCopy(Data, 0, buffer, p, d);
            }

            return buffer;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a null buffer or one under 12 bytes, and
        /// ArgumentException when the extension bit is set or the CSRC count would run past the end
        /// of the buffer.
        /// </summary>
        public static RTPPacket FromByte(byte[] buffer)
        {
            if (buffer == null || buffer.Length < 12)
            {
                throw new ArgumentOutOfRangeException();
            }

            RTPPacket p = new RTPPacket();
            p.Version = (byte)((buffer[0] >> 6) & 0x3);

            bool padding = ((buffer[0] >> 5) & 0x1) == 1;
            p.Padding = padding;
            bool extend = ((buffer[0] >> 4) & 0x1) == 1;
            byte csrcCount = (byte)(buffer[0] & 0xF);

            p.Marker = ((buffer[1] >> 7) & 0x1) == 1;
            p.Payload = (PayloadType)(buffer[1] & 0x7F);

            p.SequenceNumber = (ushort)((buffer[2] << 8) | buffer[3]);

            // The bytes are shifted as int values, and the cast to uint keeps the bit pattern, so
            // a leading byte of 0x80 or more still gives the correct unsigned value.
            p.TimeStamp = (uint)(buffer[4] << 24 | buffer[5] << 16 | buffer[6] << 8 | buffer[7]);
            p.SynchronizingSource = (uint)(buffer[8] << 24 | buffer[9] << 16 | buffer[10] << 8 | buffer[11]);

            // We have no extension support yet
            if(extend || (csrcCount * 4) + 12 > buffer.Length)
            {
                throw new ArgumentException();
            }

            var p0 = 12;
            p.ContributingSources = new List<uint>();
            for(int i = 0; i < csrcCount; ++i)
            {
                p.ContributingSources.Add((uint)(buffer[p0]<<24 | buffer[p0+1]<<16 | buffer[p0+2]<<8 | buffer[p0+3]));
                p0 += 4;
            }

            // Every byte after the CSRC list becomes Data, copied into a new array; a 12-byte
            // datagram with no CSRCs gives an empty array, not null.
            p.Data = new byte[buffer.Length - p0];
            Buffer.BlockCopy(buffer, p0, p.Data, 0, p.Data.Length);

            return p;
        }

        /// <summary>
        /// The validity test shared by the field readers checks only for at least 12 bytes and
        /// version bits equal to 2; it ignores the extension bit and the CSRC count, which FromByte
        /// does check.
        /// </summary>
        private static bool CheckHeader(byte[] buffer)
        {
            if(buffer == null || buffer.Length < 12)
            {
                return false;
            }

            // Check protocol version
            if (((buffer[0] >> 6) & 0x3) != 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The version is read at Offset, so the segment need not start at the beginning of the
        /// array.
        /// </summary>
        private static bool CheckHeader(ArraySegment<byte> buffer)
        {
            if (buffer.Array == null || buffer.Count < 12)
            {
                return false;
            }

            // Check protocol version
            if (((buffer.Array[buffer.Offset] >> 6) & 0x3) != 2)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the SSRC from bytes 8-11 without parsing the whole packet; it returns false with
        /// ssrc 0 when the header check fails.
        /// </summary>
        public static bool GetSynchronizingSource(byte[] buffer, out uint ssrc)
        {
            if(!CheckHeader(buffer))
            {
                ssrc = 0;
                return false;
            }

            ssrc = (uint)(buffer[8] << 24 | buffer[9] << 16 | buffer[10] << 8 | buffer[11]);
            return true;
        }

        public static bool GetSynchronizingSource(ArraySegment<byte> buffer, out uint ssrc)
        {
            if (!CheckHeader(buffer))
            {
                ssrc = 0;
                return false;
            }

            ssrc = (uint)(buffer.Array[8 + buffer.Offset] << 24 | buffer.Array[9 + buffer.Offset] << 16 | buffer.Array[10 + buffer.Offset] << 8 | buffer.Array[11 + buffer.Offset]);
            return true;
        }

        public static bool GetPayloadType(byte[] buffer, out byte payloadType)
        {
            if (!CheckHeader(buffer))
            {
                payloadType = 0;
                return false;
            }

            // Masking off the marker bit leaves the raw 7-bit number, which may match no named
            // PayloadType.
            payloadType = (byte)(buffer[1] & 0x7F);
            return true;
        }

        public static bool GetPayloadType(ArraySegment<byte> buffer, out byte payloadType)
        {
            if (!CheckHeader(buffer))
            {
                payloadType = 0;
                return false;
            }

            payloadType =  (byte)(buffer.Array[1+buffer.Offset] & 0x7F);
            return true;
        }
    }
}
