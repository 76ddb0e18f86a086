/*
 * Rebuilds an H.264 byte stream from RTP packets and cuts it into samples. EnqueueData passes each
 * packet through the depacketizer and appends every NAL unit, with a start code, to a shared
 * buffer. ProcessData finds start codes in that buffer, cuts out the unit between the previous
 * start code and the next one, and files parameter sets and slices into the current sample. Each
 * complete sample is yielded, and the next sample starts out with the latest parameter sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MvvmCross;
using LanteVio.Protocols.RTP;
using LanteVio.SIP.Codecs.H264;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using LogCategory = quadaRa.Core.Models.Logger.LogCategory;

namespace quadaRa.Core.Services.Video
{
    public enum NalUnitStart
    {
        None = -1,
        _00_00_01 = 3,
        _00_00_00_01 = 4,
    }

    /// <summary>
    /// Index, start code length and type of one start code found in the buffer. None (Index -1)
    /// means no start code has been found yet.
    /// </summary>
    internal struct NalUnitHeader
    {
        public int Index;
        public NalUnitStart Start;
        public NalUnitType Type;

        public static NalUnitHeader None => new NalUnitHeader
        {Index = -1, Type = NalUnitType.Unspecified};

        public override bool Equals(object? obj)
        {
            if (obj is NalUnitHeader header)
            {
                return Index == header.Index && Start == header.Start && Type == header.Type;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Index | (int) Start << 16 | (byte) Type << 24;
        }

        /// <summary>
        /// NalUnitStart values equal the start code length. Example: a four-byte code at index 10
        /// gives 14, the NAL header byte. None leaves Start at 0, so it gives -1, which
        /// SearchNalUnitHeader clamps to 0.
        /// </summary>
        public int PayloadStartIndex => Index + (int) Start;
    }

    internal class H264SampleBuilder
    {
        /// <summary>
        /// Four-byte start code, used for AUD, SPS, PPS and SEI units; ShortStartSequence is used
        /// for every other unit type.
        /// </summary>
        private static byte[] StartSequence = new byte[]{0, 0, 0, 1};
        private static byte[] ShortStartSequence = new byte[]{0, 0, 1};

        private readonly IObserver<byte[]> _onPPS;
        private readonly IObserver<byte[]> _onSPS;

        public byte[]? SequenceParameterSet { get; set; }
        public byte[]? PictureParameterSet { get; set; }

        private readonly List<byte> _buffer = new List<byte>(100 * Constants.KB);

        private ILogger _logger;
        private IH264Depacketizer _depacketizer;
        /// <summary>
        /// Start code of the unit still being collected; that unit ends at the next start code
        /// found.
        /// </summary>
        private NalUnitHeader _currentHeader = NalUnitHeader.None;
        private H264Sample _currentSample = new H264Sample();

        public H264SampleBuilder(IObserver<byte[]> onPPS, IObserver<byte[]> onSPS)
        {
            _onPPS = onPPS;
            _onSPS = onSPS;
        }

        private ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = Mvx.IoCProvider.Resolve<ILogger>();
                }

                return _logger;
            }
        }

        /// <summary>
        /// Resolved from the MvvmCross IoC container on first use, so the container must be set up
        /// before the first EnqueueData call.
        /// </summary>
        private IH264Depacketizer Depacketizer
        {
            get
            {
                if (_depacketizer == null)
                {
                    _depacketizer = Mvx.IoCProvider.Resolve<IH264Depacketizer>();
                }

                return _depacketizer;
            }
        }

        /// <summary>
        /// The depacketizer may return zero or more units for one packet. Each unit goes to
        /// ExtendStart with its chosen start code and is appended under the buffer lock.
        /// </summary>
        public void EnqueueData(RTPPacket rtpPacket)
        {
            lock (_buffer)
            {
                foreach (var (type, data) in Depacketizer.Process(rtpPacket))
                {
                    byte[] startSequence;
                    switch (type)
                    {
                        case H264Parse.NalUnitTypes.NALTypeAUD:
                        case H264Parse.NalUnitTypes.NALTypeSPS:
                        case H264Parse.NalUnitTypes.NALTypePPS:
                        case H264Parse.NalUnitTypes.NALTypeSEI:
                            startSequence = StartSequence;
                            break;
                        default:
                            startSequence = ShortStartSequence;
                            break;
                    }

                    var bufferWithStart = data.ExtendStart(startSequence);

                    _buffer.AddRange(bufferWithStart);
                }
            }
        }

        /// <summary>
        /// A unit is extracted only after the next start code has arrived, so the last unit in the
        /// buffer waits for a later call. Example: for 00 00 00 01 67 .. 00 00 00 01 68 .., the
        /// first unit is cut out only once the second start code is found.
        /// </summary>
        public IEnumerable<H264Sample> ProcessData()
        {
            // Search NAL unit header
            while (SearchNalUnitHeader(_buffer, _currentHeader, out var header))
            {
                // Extract NAL unit
                if (!_currentHeader.Equals(NalUnitHeader.None))
                {
                    byte[] data;

                    lock (_buffer)
                    {
                        // The copy starts at _currentHeader.Index, so it includes its own start
                        // code. Removing everything before the new header moves that header to
                        // index 0.
                        data = _buffer.GetRange(_currentHeader.Index, header.Index - _currentHeader.Index).ToArray();
                        _buffer.RemoveRange(0, header.Index);
                    }

                    header.Index = 0;

                    // Parameter sets update both the sample and the remembered copies and are
                    // pushed to the observers. Slices set the sample data and start length. Other
                    // types are dropped.
                    switch (_currentHeader.Type)
                    {
                        case NalUnitType.PictureParameterSet:
                            _currentSample.PictureParameterSet = PictureParameterSet = data;
                            _onPPS.OnNext(data);
                            break;
                        case NalUnitType.SequenceParameterSet:
                            _currentSample.SequenceParameterSet = SequenceParameterSet = data;
                            _onSPS.OnNext(data);
                            break;
                        case NalUnitType.CodedSliceOfANonIdrPicture:
                        case NalUnitType.CodedSliceOfAIdrPicture:
                            _currentSample.Data = data;
                            _currentSample.Start = _currentHeader.Start;
                            break;
                        case NalUnitType.AccessUnitDelimiter:
                        default:
                            break;
                    }
                }

                _currentHeader = header;

                // Without SPS, PPS and data the enumeration stops; the next call resumes the
                // search after _currentHeader.
                if (!_currentSample.IsComplete)
                    yield break;

                var sample = _currentSample;

                // Carrying the latest parameter sets lets the next slice complete a sample on its
                // own.
                _currentSample = new H264Sample
                {
                    PictureParameterSet = PictureParameterSet,
                    SequenceParameterSet = SequenceParameterSet,
                    Data = null,
                };

                yield return sample;
            }
        }

        private static bool SearchNalUnitHeader(List<byte> inputBuffer, NalUnitHeader previousHeader,
            out NalUnitHeader header)
        {
            // Scanning starts just past the previous start code so that code is not found again.
            // 00 00 01 is checked before 00 00 00 01, and either one needs its NAL header byte to
            // be in the buffer already.
            for (var i = Math.Max(0, previousHeader.PayloadStartIndex); i < inputBuffer.Count; i++)
            {
                if (i + 2 < inputBuffer.Count && inputBuffer[i] == 0 && inputBuffer[i + 1] == 0)
                {
                    if (i + 3 < inputBuffer.Count && inputBuffer[i + 2] == 1)
                    {
                        header = new NalUnitHeader
                            {Index = i, Start = NalUnitStart._00_00_01, Type = (NalUnitType) (inputBuffer[i + 3] & 0x1F)};
                        return true;
                    }
                    else if (i + 4 < inputBuffer.Count && inputBuffer[i + 2] == 0 && inputBuffer[i + 3] == 1)
                    {
                        header = new NalUnitHeader
                            {Index = i, Start = NalUnitStart._00_00_00_01, Type = (NalUnitType) (inputBuffer[i + 4] & 0x1F)};
                        return true;
                    }
                }
            }

            header = NalUnitHeader.None;
            return false;
        }
    }
}
