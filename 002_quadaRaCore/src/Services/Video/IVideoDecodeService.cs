/*
 * Declares H.264 decoding. DecodeH264Packets takes an observable of RTP packets and returns a
 * disposable; samples, SPS and PPS arrive on their own observables.
 */
using System;
using System.Reactive;
using LanteVio.Protocols.RTP;

namespace quadaRa.Core.Services.Video
{
    /// <summary>
    /// The values are the H.264 nal_unit_type codes: 1 is a non-IDR slice, 5 an IDR slice, 7 an
    /// SPS, 8 a PPS and 9 an access unit delimiter.
    /// </summary>
    internal enum NalUnitType : byte
    {
        Unspecified = 0,
        CodedSliceOfANonIdrPicture = 1,
        CodedSliceOfAIdrPicture = 5,
        SequenceParameterSet = 7,
        PictureParameterSet = 8,
        AccessUnitDelimiter = 9
    }

    public interface IVideoDecodeService
    {
        IDisposable DecodeH264Packets(IObservable<RTPPacket> onDataReceived);
        IObservable<byte[]> OnNewSample();
        IObservable<byte[]> PPS { get; }
        IObservable<byte[]> SPS { get; }
        /// <summary>
        /// Emits once for each complete sample that leaves the decoding pipeline.
        /// </summary>
        IObservable<Unit> FrameDecoded { get; }
    }
}
