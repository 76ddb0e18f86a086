using System;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Services.Video
{
    public enum NalUnitStart
    {
        /// <summary>
        /// The values are the start code lengths in bytes, 3 or 4.
        /// </summary>
        _00_00_01 = 3,
        _00_00_00_01 = 4,
    }

    /// <summary>
    /// The values match the H.264 NAL unit type numbers.
    /// </summary>
    internal enum NalUnitType : byte
    {
        Unspecified = 0,
        CodedSliceOfANonIdrPicture = 1,
        CodedSliceOfAIdrPicture = 5,
        SequenceParameterSet = 7,
        PictureParameterSet = 8
    }

    /// <summary>
    /// Decodes H.264 until the returned handle is disposed, and emits samples together with SPS and
    /// PPS.
    /// </summary>
    public interface IVideoDecodeService
    {
        IDisposable DecodeH264Packets(IObservable<RTPPacket> onDataReceived);
        IObservable<byte[]> OnNewSample();
        IObservable<byte[]> PPS { get; }
        IObservable<byte[]> SPS { get; }
    }
}
