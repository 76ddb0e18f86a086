// Stand-in for the video part of Android.Media of Mono.Android: MediaCodec, MediaCodecList,
// MediaCodecInfo, MediaFormat and MediaCrypto. The one decoder takes H.264 access units: it reads the
// picture size from each sequence parameter set (csd-0 or in-band), reports it as the output format,
// and counts each picture (a slice starting a new frame, once SPS, PPS and an IDR picture were seen)
// as a decoded frame; releasing that frame with render=true shows it on the surface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Views;
using Java.Nio;

namespace Android.Media
{
    public enum MediaCodecConfigFlags { None = 0, Encode = 1 }

    [Flags]
    public enum MediaCodecBufferFlags { None = 0, KeyFrame = 1, CodecConfig = 2, EndOfStream = 4 }

    public enum MediaCodecListKind { RegularCodecs = 0, AllCodecs = 1 }

    public sealed class MediaCrypto : Java.Lang.Object
    {
    }

    public sealed class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyMaxInputSize = "max-input-size";

        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public MediaFormat() { }

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var format = new MediaFormat();
            format.SetString(KeyMime, mime);
            format.SetInteger(KeyWidth, width);
            format.SetInteger(KeyHeight, height);
            return format;
        }

        public void SetString(string name, string value) => _values[name] = value;

        public void SetInteger(string name, int value) => _values[name] = value;

        public void SetByteBuffer(string name, ByteBuffer bytes) => _values[name] = bytes;

        public string GetString(string name) => _values.TryGetValue(name, out var value) ? value as string : null;

        /// <summary>
        /// A missing or non-integer key throws a plain Java.Lang.RuntimeException in this stub;
        /// Android's MediaFormat.getInteger fails on unboxing with NullPointerException or
        /// ClassCastException instead.
        /// </summary>
        public int GetInteger(string name) => _values.TryGetValue(name, out var value) && value is int i ? i : throw new Java.Lang.RuntimeException("no integer " + name);

        public ByteBuffer GetByteBuffer(string name) => _values.TryGetValue(name, out var value) ? value as ByteBuffer : null;

        public bool ContainsKey(string name) => _values.ContainsKey(name);

        public override string ToString() => "{" + string.Join(", ", _values.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public sealed class MediaCodecInfo : Java.Lang.Object
    {
        internal MediaCodecInfo(string name) { Name = name; }

        public string Name { get; }
    }

    public sealed class MediaCodecList : Java.Lang.Object
    {
        public MediaCodecList(MediaCodecListKind kind) { }

        /// <summary>
        /// Only the mime type is looked at in this stub: video/avc gives the one decoder at any
        /// size or profile and every other type gives null, whereas Android also matches the
        /// format's other keys against each codec's capabilities.
        /// </summary>
        public string FindDecoderForFormat(MediaFormat format) => format.GetString(MediaFormat.KeyMime) == MediaCodec.AvcMime ? MediaCodec.AvcDecoderName : null;
    }

    public sealed class MediaCodec : Java.Lang.Object
    {
        internal const string AvcMime = "video/avc";
        internal const string AvcDecoderName = "OMX.google.h264.decoder";

        public const int InfoTryAgainLater = -1;
        public const int InfoOutputFormatChanged = -2;
        public const int InfoOutputBuffersChanged = -3;

        const int InputBufferCount = 4;
        const int DefaultInputSize = 2 * 1024 * 1024;

        enum CodecState { Uninitialized, Configured, Executing, Released }

        readonly object _lock = new object();
        readonly Queue<int> _freeInputs = new Queue<int>();
        readonly Queue<(int index, BufferInfo info)> _outputs = new Queue<(int, BufferInfo)>();
        readonly HashSet<int> _heldOutputs = new HashSet<int>();
        ByteBuffer[] _inputBuffers;
        CodecState _state;
        Surface _surface;
        int _width, _height;
        bool _formatChangePending;
        bool _hasPps, _hasIdr;
        int _nextOutput;

        MediaCodec(string name) { CodecInfo = new MediaCodecInfo(name); }

        public static MediaCodec CreateDecoderByType(string type) =>
            type == AvcMime ? new MediaCodec(AvcDecoderName) : throw new Java.IO.IOException("No decoder for " + type);

        public static MediaCodec CreateByCodecName(string name) =>
            name == AvcDecoderName ? new MediaCodec(name) : throw new Java.Lang.IllegalArgumentException("Unknown codec " + name);

        public MediaCodecInfo CodecInfo { get; }

        /// <summary>
        /// The format of the decoded frames: raw video of the size the last SPS gave.
        /// </summary>
        public MediaFormat OutputFormat
        {
            get
            {
                lock (_lock) return MediaFormat.CreateVideoFormat("video/raw", _width, _height);
            }
        }

        void Require(params CodecState[] states)
        {
            if (!states.Contains(_state)) throw new Java.Lang.IllegalStateException($"codec is {_state}");
        }

        public void Configure(MediaFormat format, Surface surface, MediaCrypto crypto, MediaCodecConfigFlags flags)
        {
            lock (_lock)
            {
                Require(CodecState.Uninitialized);
                _surface = surface;
                _width = format.ContainsKey(MediaFormat.KeyWidth) ? format.GetInteger(MediaFormat.KeyWidth) : 0;
                _height = format.ContainsKey(MediaFormat.KeyHeight) ? format.GetInteger(MediaFormat.KeyHeight) : 0;
                var size = format.ContainsKey(MediaFormat.KeyMaxInputSize) ? format.GetInteger(MediaFormat.KeyMaxInputSize) : 0;
                _inputBuffers = Enumerable.Range(0, InputBufferCount).Select(_ => ByteBuffer.Allocate(size > 0 ? size : DefaultInputSize)).ToArray();
                _hasPps = _hasIdr = false;
                foreach (var csd in new[] { "csd-0", "csd-1" }.Select(format.GetByteBuffer).Where(b => b != null))
                    Decode(csd.Array, 0, csd.Limit(), 0);
                _state = CodecState.Configured;
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                Require(CodecState.Configured);
                _freeInputs.Clear();
                for (var i = 0; i < InputBufferCount; i++) _freeInputs.Enqueue(i);
                _state = CodecState.Executing;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                Require(CodecState.Configured, CodecState.Executing);
                _outputs.Clear();
                _heldOutputs.Clear();
                _state = CodecState.Uninitialized;
                Monitor.PulseAll(_lock);
            }
        }

        public void Release()
        {
            lock (_lock)
            {
                _state = CodecState.Released;
                Monitor.PulseAll(_lock);
            }
        }

        protected override void Dispose(bool disposing) => Release();

        public ByteBuffer[] GetInputBuffers()
        {
            lock (_lock)
            {
                Require(CodecState.Executing);
                return _inputBuffers.ToArray();
            }
        }

        public ByteBuffer GetInputBuffer(int index)
        {
            lock (_lock)
            {
                Require(CodecState.Executing);
                // Any index is accepted here, dequeued or not, and the buffer comes back cleared;
                // Android's getInputBuffer gives null for an index that is not a dequeued input
                // buffer.
                return _inputBuffers[index].Clear();
            }
        }

        /// <summary>
        /// The index of a free input buffer, waiting up to the timeout in microseconds (negative: for
        /// ever); InfoTryAgainLater when none became free.
        /// </summary>
        public int DequeueInputBuffer(long timeoutUs) => Dequeue(timeoutUs, () => _freeInputs.Count > 0 ? _freeInputs.Dequeue() : (int?)null);

        public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags)
        {
            lock (_lock)
            {
                Require(CodecState.Executing);
                // Decoding happens at once under the lock and the flags are ignored in this stub,
                // so EndOfStream never brings back an output carrying that flag, as Android's
                // decoder does once drained.
                Decode(_inputBuffers[index].Array, offset, size, presentationTimeUs);
                _freeInputs.Enqueue(index);
                Monitor.PulseAll(_lock);
            }
        }

        public int DequeueOutputBuffer(BufferInfo info, long timeoutUs) => Dequeue(timeoutUs, () =>
        {
            if (_formatChangePending)
            {
                _formatChangePending = false;
                return InfoOutputFormatChanged;
            }
            if (_outputs.Count == 0) return null;
            var (index, decoded) = _outputs.Dequeue();
            info.Set(decoded.Offset, decoded.Size, decoded.PresentationTimeUs, decoded.Flags);
            _heldOutputs.Add(index);
            return index;
        });

        public void ReleaseOutputBuffer(int index, bool render)
        {
            lock (_lock)
            {
                Require(CodecState.Executing);
                if (!_heldOutputs.Remove(index)) throw new Java.Lang.IllegalStateException("output buffer " + index + " is not dequeued");
                // Rendering only hands the picture size to the surface's RenderFrame in this stub;
                // no decoded image reaches it.
                if (render) _surface?.RenderFrame(_width, _height);
            }
        }

        int Dequeue(long timeoutUs, Func<int?> take)
        {
            lock (_lock)
            {
                var deadline = timeoutUs < 0 ? long.MaxValue : Environment.TickCount64 + timeoutUs / 1000;
                while (true)
                {
                    Require(CodecState.Executing);
                    if (take() is int index) return index;
                    var wait = deadline - Environment.TickCount64;
                    if (wait <= 0) return InfoTryAgainLater;
                    Monitor.Wait(_lock, TimeSpan.FromMilliseconds(Math.Min(wait, int.MaxValue)));
                }
            }
        }

        /// <summary>
        /// Splits the Annex B stream into NAL units: SPS set the picture size, slices starting a
        /// picture become decoded frames.
        /// </summary>
        void Decode(byte[] data, int offset, int size, long presentationTimeUs)
        {
            foreach (var nal in NalUnits(data, offset, size))
            {
                var type = nal[0] & 0x1f;
                if (type == 7)
                {
                    var (width, height) = H264.PictureSize(nal);
                    if (width != _width || height != _height) _formatChangePending = true;
                    (_width, _height) = (width, height);
                }
                else if (type == 8)
                {
                    _hasPps = true;
                }
                else if ((type == 1 || type == 5) && nal.Length > 1 && H264.FirstMbInSlice(nal) == 0)
                {
                    _hasIdr |= type == 5;
                    if (_width == 0 || !_hasPps || !_hasIdr) continue;
                    // No pixels are decoded in this stub: an output only records the byte size a
                    // 4:2:0 frame would have, width times height times 3/2, so 640x480 gives
                    // 460800.
                    var info = new BufferInfo();
                    info.Set(0, _width * _height * 3 / 2, presentationTimeUs, type == 5 ? MediaCodecBufferFlags.KeyFrame : 0);
                    _outputs.Enqueue((_nextOutput, info));
                    _nextOutput = (_nextOutput + 1) % 16;
                }
            }
        }

        static IEnumerable<byte[]> NalUnits(byte[] data, int offset, int size)
        {
            var end = offset + size;
            var starts = new List<(int payload, int code)>();
            for (var i = offset; i + 2 < end; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                {
                    starts.Add((i + 3, i > offset && data[i - 1] == 0 ? i - 1 : i));
                    i += 2;
                }
            }
            if (starts.Count == 0)
            {
                if (size > 0) yield return data.Skip(offset).Take(size).ToArray();
                yield break;
            }
            for (var n = 0; n < starts.Count; n++)
            {
                var stop = n + 1 < starts.Count ? starts[n + 1].code : end;
                if (stop > starts[n].payload) yield return data.Skip(starts[n].payload).Take(stop - starts[n].payload).ToArray();
            }
        }

        public sealed class BufferInfo : Java.Lang.Object
        {
            public int Offset { get; set; }

            public int Size { get; set; }

            public long PresentationTimeUs { get; set; }

            public MediaCodecBufferFlags Flags { get; set; }

            public void Set(int newOffset, int newSize, long newTimeUs, MediaCodecBufferFlags newFlags)
            {
                Offset = newOffset;
                Size = newSize;
                PresentationTimeUs = newTimeUs;
                Flags = newFlags;
            }
        }

        public class CryptoException : Java.Lang.RuntimeException
        {
            public CryptoException(int errorCode, string detailMessage) : base(detailMessage) { ErrorCode = errorCode; }

            public int ErrorCode { get; }
        }
    }

    /// <summary>
    /// Reads the fields of H.264 NAL units (ITU-T H.264, 7.3.2.1 and 7.3.3).
    /// </summary>
    static class H264
    {
        sealed class BitReader
        {
            readonly byte[] _rbsp;
            int _bit;

            internal BitReader(byte[] nal)
            {
                // The payload without the NAL header byte and the emulation prevention bytes (00 00 03).
                var rbsp = new List<byte>(nal.Length);
                var zeros = 0;
                for (var i = 1; i < nal.Length; i++)
                {
                    if (zeros >= 2 && nal[i] == 3)
                    {
                        zeros = 0;
                        continue;
                    }
                    zeros = nal[i] == 0 ? zeros + 1 : 0;
                    rbsp.Add(nal[i]);
                }
                _rbsp = rbsp.ToArray();
            }

            internal int Bit()
            {
                if (_bit >= _rbsp.Length * 8) throw new Java.Lang.IllegalArgumentException("truncated NAL unit");
                var value = (_rbsp[_bit / 8] >> (7 - _bit % 8)) & 1;
                _bit++;
                return value;
            }

            internal int Bits(int count)
            {
                var value = 0;
                for (var i = 0; i < count; i++) value = (value << 1) | Bit();
                return value;
            }

            /// <summary>Unsigned exp-Golomb code ue(v).</summary>
            internal int Ue()
            {
                var zeros = 0;
                while (Bit() == 0) zeros++;
                return (1 << zeros) - 1 + Bits(zeros);
            }

            /// <summary>Signed exp-Golomb code se(v).</summary>
            internal int Se()
            {
                var k = Ue();
                return (k & 1) == 1 ? (k + 1) / 2 : -(k / 2);
            }
        }

        internal static int FirstMbInSlice(byte[] nal) => new BitReader(nal).Ue();

        /// <summary>
        /// The cropped picture size a sequence parameter set gives.
        /// </summary>
        internal static (int width, int height) PictureSize(byte[] sps)
        {
            var r = new BitReader(sps);
            var profileIdc = r.Bits(8);
            r.Bits(16); // constraint flags, reserved bits, level_idc
            r.Ue(); // seq_parameter_set_id
            var chromaFormatIdc = 1;
            if (new[] { 100, 110, 122, 244, 44, 83, 86, 118, 128, 138, 139, 134, 135 }.Contains(profileIdc))
            {
                chromaFormatIdc = r.Ue();
                if (chromaFormatIdc == 3) r.Bit(); // separate_colour_plane_flag
                r.Ue(); // bit_depth_luma_minus8
                r.Ue(); // bit_depth_chroma_minus8
                r.Bit(); // qpprime_y_zero_transform_bypass_flag
                if (r.Bit() == 1) // seq_scaling_matrix_present_flag
                {
                    for (var i = 0; i < (chromaFormatIdc != 3 ? 8 : 12); i++)
                    {
                        if (r.Bit() == 0) continue;
                        int last = 8, next = 8;
                        for (var j = 0; j < (i < 6 ? 16 : 64); j++)
                        {
                            if (next != 0) next = (last + r.Se() + 256) % 256;
                            last = next == 0 ? last : next;
                        }
                    }
                }
            }
            r.Ue(); // log2_max_frame_num_minus4
            var picOrderCntType = r.Ue();
            if (picOrderCntType == 0)
            {
                r.Ue(); // log2_max_pic_order_cnt_lsb_minus4
            }
            else if (picOrderCntType == 1)
            {
                r.Bit(); // delta_pic_order_always_zero_flag
                r.Se(); // offset_for_non_ref_pic
                r.Se(); // offset_for_top_to_bottom_field
                var cycle = r.Ue();
                for (var i = 0; i < cycle; i++) r.Se();
            }
            r.Ue(); // max_num_ref_frames
            r.Bit(); // gaps_in_frame_num_value_allowed_flag
            var widthInMbs = r.Ue() + 1;
            var heightInMapUnits = r.Ue() + 1;
            var frameMbsOnly = r.Bit();
            if (frameMbsOnly == 0) r.Bit(); // mb_adaptive_frame_field_flag
            r.Bit(); // direct_8x8_inference_flag
            int cropLeft = 0, cropRight = 0, cropTop = 0, cropBottom = 0;
            if (r.Bit() == 1) // frame_cropping_flag
            {
                cropLeft = r.Ue();
                cropRight = r.Ue();
                cropTop = r.Ue();
                cropBottom = r.Ue();
            }
            var cropUnitX = chromaFormatIdc == 0 || chromaFormatIdc == 3 ? 1 : 2;
            var cropUnitY = (chromaFormatIdc == 1 ? 2 : 1) * (2 - frameMbsOnly);
            return (widthInMbs * 16 - (cropLeft + cropRight) * cropUnitX,
                (2 - frameMbsOnly) * heightInMapUnits * 16 - (cropTop + cropBottom) * cropUnitY);
        }
    }
}
