using System;
using System.Collections.Generic;
using System.IO;
using LanteVio.Protocols.RTP;

namespace LanteVio.SIP.Codecs.H264
{
    /// <summary>
    /// Turns H.264 RTP payloads (RFC 6184, non-interleaved mode) back into NAL units without start
    /// codes: a single unit is passed on, a STAP-A is split into its units and FU-A fragments are
    /// joined. A fragmented unit with a missing packet is dropped.
    /// </summary>
    public class H264Depacketizer
    {
        private readonly MemoryStream _Fragments;
        private bool _InFragment;
        private ushort _LastSequenceNumber;

        /// <param name="bufferSizeKb">initial size of the buffer that joins fragments, in KiB</param>
        public H264Depacketizer(int bufferSizeKb)
        {
            _Fragments = new MemoryStream(bufferSizeKb * 1024);
        }

        /// <summary>
        /// Returns the units that this packet completes, with their types; often none while a
        /// fragmented unit is still open.
        /// </summary>
        public IEnumerable<KeyValuePair<H264Parse.NalUnitTypes, byte[]>> Process(RTPPacket packet)
        {
            var units = new List<KeyValuePair<H264Parse.NalUnitTypes, byte[]>>();
            byte[] data = packet.Data;
            bool inSequence = _InFragment && packet.SequenceNumber == (ushort)(_LastSequenceNumber + 1);
            _LastSequenceNumber = packet.SequenceNumber;
            if (data == null || data.Length < 1)
                return units;

            switch (H264Parse.GetNalUnitType(data[0]))
            {
                case H264Parse.NalUnitTypes.NALTypeSTAPA:
                    _InFragment = false;
                    // After the STAP-A header each unit follows its 16-bit big-endian size.
                    for (int pos = 1; pos + 2 <= data.Length;)
                    {
                        int size = data[pos] << 8 | data[pos + 1];
                        pos += 2;
                        if (size == 0 || pos + size > data.Length)
                            break;
                        AddUnit(units, data, pos, size);
                        pos += size;
                    }
                    break;

                case H264Parse.NalUnitTypes.NALTypeFUA:
                    if (data.Length < 3)
                        break;
                    // FU header: S (start), E (end), R, then the type of the fragmented unit.
                    bool start = (data[1] & 0x80) != 0, end = (data[1] & 0x40) != 0;
                    if (start)
                    {
                        _Fragments.SetLength(0);
                        // The unit header is rebuilt from F and NRI of the FU indicator and the type.
                        _Fragments.WriteByte((byte)(data[0] & 0xE0 | data[1] & 0x1F));
                        _InFragment = true;
                    }
                    else if (!inSequence)
                    {
                        _InFragment = false;
                        break;
                    }
                    _Fragments.Write(data, 2, data.Length - 2);
                    if (end)
                    {
                        _InFragment = false;
                        AddUnit(units, _Fragments.GetBuffer(), 0, (int)_Fragments.Length);
                    }
                    break;

                default:
                    _InFragment = false;
                    // Types 1 to 23 are single units; the interleaved-mode packets are not used.
                    if ((data[0] & 0x1F) is >= 1 and <= 23)
                        AddUnit(units, data, 0, data.Length);
                    break;
            }
            return units;
        }

        private static void AddUnit(List<KeyValuePair<H264Parse.NalUnitTypes, byte[]>> units, byte[] data, int offset, int length)
        {
            var unit = new byte[length];
            Buffer.BlockCopy(data, offset, unit, 0, length);
            units.Add(new KeyValuePair<H264Parse.NalUnitTypes, byte[]>(H264Parse.GetNalUnitType(unit[0]), unit));
        }
    }
}
