// Stand-in for the gateway device's door station media: its camera (a synthetic H.264 stream of
// SPS, PPS and I_PCM slices sent as RTP, large NAL units fragmented into FU-A as a camera does, and
// JPEG snapshots), its loudspeaker/microphone (a PCMU tone over RTP, the app's audio written to WAV).
// RTP goes to 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Gateway
{
    public static class Media
    {
        public const int VideoWidth = 176, VideoHeight = 144, H264PayloadType = 99;
        private const int MaxRtpPayload = 1200;

        // ---- audio ----

        /// <summary>A two-tone chime at 8 kHz, 16 bit; variant shifts the pitch a little.</summary>
        public static short[] Tone(double seconds, int variant = 0)
        {
            var samples = new short[(int)(seconds * 8000)];
            for (var i = 0; i < samples.Length; i++)
                samples[i] = ToneSample(i, variant);
            return samples;
        }

        public static short ToneSample(long i, int variant)
        {
            var t = i / 8000.0;
            var frequency = (t % 1.0 < 0.5 ? 660 : 550) + 10 * (variant % 5);
            var envelope = 1.0 - (t % 0.5) * 1.2;
            return (short)(8000 * envelope * Math.Sin(2 * Math.PI * frequency * t));
        }

        public static byte MuLawEncode(short sample)
        {
            const int bias = 0x84, clip = 32635;
            int pcm = sample;
            var sign = pcm < 0 ? 0x80 : 0;
            if (sign != 0) pcm = -pcm;
            if (pcm > clip) pcm = clip;
            pcm += bias;
            var exponent = 7;
            for (var mask = 0x4000; (pcm & mask) == 0 && exponent > 0; exponent--, mask >>= 1) { }
            var mantissa = (pcm >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }

        public static short MuLawDecode(byte value)
        {
            int u = ~value;
            var t = (((u & 0x0F) << 3) + 0x84) << ((u & 0x70) >> 4);
            return (short)((u & 0x80) != 0 ? 0x84 - t : t - 0x84);
        }

        public static byte[] Wav(short[] samples)
        {
            var stream = new MemoryStream();
            using (var writer = new WavWriter(stream, true))
                writer.Write(samples, 0, samples.Length);
            return stream.ToArray();
        }

        /// <summary>Writes 8 kHz 16-bit mono PCM; the sizes in the header are set on Dispose.</summary>
        public class WavWriter : IDisposable
        {
            private readonly Stream _stream;
            private readonly bool _leaveOpen;
            private int _dataBytes;

            public WavWriter(Stream stream, bool leaveOpen = false)
            {
                _stream = stream;
                _leaveOpen = leaveOpen;
                WriteHeader();
            }

            public void Write(short[] samples, int offset, int count)
            {
                lock (_stream)
                {
                    for (var i = offset; i < offset + count; i++)
                    {
                        _stream.WriteByte((byte)samples[i]);
                        _stream.WriteByte((byte)(samples[i] >> 8));
                    }
                    _dataBytes += count * 2;
                }
            }

            private void WriteHeader()
            {
                var w = new BinaryWriter(_stream, Encoding.ASCII, true);
                _stream.Position = 0;
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + _dataBytes);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
                w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(_dataBytes);
                w.Flush();
            }

            public void Dispose()
            {
                lock (_stream)
                {
                    WriteHeader();
                    _stream.Position = _stream.Length;
                    if (!_leaveOpen) _stream.Dispose();
                }
            }
        }

        // ---- pictures ----

        /// <summary>A 320x240 JPEG (baseline JFIF) snapshot of the camera: a door in a wall, lit differently per call and time.</summary>
        public static byte[] Picture(string camera, DateTime time, int seed)
        {
            const int width = 320, height = 240;
            var rgb = new byte[width * height * 3];
            var hue = (camera.GetHashCode() & 0x3F) + seed * 23 + time.Second;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var door = x > 120 && x < 200 && y > 50;
                    var light = 255 - Math.Abs(x - 160) / 2 - y / 4;
                    var p = (y * width + x) * 3;
                    rgb[p] = (byte)(door ? 90 + hue % 60 : light * 3 / 4);
                    rgb[p + 1] = (byte)(door ? 50 : light * 2 / 3);
                    rgb[p + 2] = (byte)(door ? 30 : (light + hue) % 200);
                }
            }
            return Jpeg(rgb, width, height);
        }

        // The example tables of the JPEG standard (ITU T.81 annex K): luminance quantization in zigzag
        // order, and the luminance DC and AC Huffman tables (bit counts, then symbols), which hold
        // every symbol, so all three components use them.
        private static readonly int[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        private static readonly byte[] Quantization =
        {
            16, 11, 12, 14, 12, 10, 16, 14, 13, 14, 18, 17, 16, 19, 24, 40, 26, 24, 22, 22, 24, 49, 35, 37, 29, 40, 58, 51, 61, 60, 57, 51,
            56, 55, 64, 72, 92, 78, 64, 68, 87, 69, 55, 56, 80, 109, 81, 87, 95, 98, 103, 104, 103, 62, 77, 113, 121, 112, 100, 120, 92, 101, 103, 99
        };

        private static readonly byte[] DcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcSymbols = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] AcBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };

        private static readonly byte[] AcSymbols =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1,
            0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56,
            0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85,
            0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa,
            0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6,
            0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        /// <summary>Baseline JPEG of RGB pixels (width and height multiples of 8): YCbCr without subsampling.</summary>
        private static byte[] Jpeg(byte[] rgb, int width, int height)
        {
            var jpeg = new MemoryStream();
            void Segment(int marker, params byte[][] parts)
            {
                var length = 2;
                foreach (var part in parts) length += part.Length;
                jpeg.Write(new[] { (byte)0xFF, (byte)marker, (byte)(length >> 8), (byte)length });
                foreach (var part in parts) jpeg.Write(part);
            }

            jpeg.Write(new byte[] { 0xFF, 0xD8 });
            Segment(0xE0, Encoding.ASCII.GetBytes("JFIF\0"), new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            Segment(0xDB, new byte[] { 0 }, Quantization);
            Segment(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
            Segment(0xC4, new byte[] { 0x00 }, DcBits, DcSymbols, new byte[] { 0x10 }, AcBits, AcSymbols);
            Segment(0xDA, new byte[] { 3, 1, 0, 2, 0, 3, 0, 0, 63, 0 });

            var dc = HuffmanCodes(DcBits, DcSymbols);
            var ac = HuffmanCodes(AcBits, AcSymbols);
            var bits = new BitWriter();
            void Put(int value, int size)
            {
                // A negative value is sent as value - 1 in its size's bits (the ones' complement).
                if (size > 0) bits.Bits((uint)(value < 0 ? value - 1 : value) & ((1u << size) - 1), size);
            }
            int Size(int value) => value == 0 ? 0 : 32 - System.Numerics.BitOperations.LeadingZeroCount((uint)Math.Abs(value));

            var previous = new int[3];
            var block = new double[64];
            for (var by = 0; by < height; by += 8)
            for (var bx = 0; bx < width; bx += 8)
            for (var c = 0; c < 3; c++)
            {
                for (var i = 0; i < 64; i++)
                {
                    var p = ((by + i / 8) * width + bx + i % 8) * 3;
                    double r = rgb[p], g = rgb[p + 1], b = rgb[p + 2];
                    block[i] = c switch
                    {
                        0 => 0.299 * r + 0.587 * g + 0.114 * b,
                        1 => -0.1687 * r - 0.3313 * g + 0.5 * b + 128,
                        _ => 0.5 * r - 0.4187 * g - 0.0813 * b + 128
                    } - 128;
                }

                var coefficients = new int[64];
                for (var k = 0; k < 64; k++)
                {
                    int u = ZigZag[k] % 8, v = ZigZag[k] / 8;
                    var sum = 0.0;
                    for (var i = 0; i < 64; i++)
                        sum += block[i] * Math.Cos((2 * (i % 8) + 1) * u * Math.PI / 16) * Math.Cos((2 * (i / 8) + 1) * v * Math.PI / 16);
                    sum *= (u == 0 ? Math.Sqrt(0.5) : 1) * (v == 0 ? Math.Sqrt(0.5) : 1) / 4;
                    coefficients[k] = (int)Math.Round(sum / Quantization[k]);
                }

                var difference = coefficients[0] - previous[c];
                previous[c] = coefficients[0];
                bits.Bits(dc[Size(difference)].Code, dc[Size(difference)].Length);
                Put(difference, Size(difference));
                var run = 0;
                for (var k = 1; k < 64; k++)
                {
                    if (coefficients[k] == 0)
                    {
                        run++;
                        continue;
                    }
                    for (; run > 15; run -= 16)
                        bits.Bits(ac[0xF0].Code, ac[0xF0].Length);
                    var symbol = (run << 4) | Size(coefficients[k]);
                    bits.Bits(ac[symbol].Code, ac[symbol].Length);
                    Put(coefficients[k], Size(coefficients[k]));
                    run = 0;
                }
                if (run > 0)
                    bits.Bits(ac[0].Code, ac[0].Length);
            }
            while (!bits.Aligned) bits.Bits(1, 1);

            // A 0xFF in the entropy-coded data is followed by a stuffed zero byte.
            foreach (var b in bits.ToArray())
            {
                jpeg.WriteByte(b);
                if (b == 0xFF) jpeg.WriteByte(0);
            }
            jpeg.Write(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }

        /// <summary>The canonical codes of a Huffman table, by symbol.</summary>
        private static (uint Code, int Length)[] HuffmanCodes(byte[] bits, byte[] symbols)
        {
            var codes = new (uint, int)[256];
            uint code = 0;
            var next = 0;
            for (var length = 1; length <= 16; length++, code <<= 1)
                for (var i = 0; i < bits[length - 1]; i++)
                    codes[symbols[next++]] = (code++, length);
            return codes;
        }

        // ---- H.264 ----

        private class BitWriter
        {
            private readonly List<byte> _bytes = new List<byte>();
            private int _bit;

            public bool Aligned => _bit == 0;

            public void Bits(uint value, int count)
            {
                for (var i = count - 1; i >= 0; i--)
                {
                    if (_bit == 0) _bytes.Add(0);
                    if (((value >> i) & 1) != 0) _bytes[_bytes.Count - 1] |= (byte)(0x80 >> _bit);
                    _bit = (_bit + 1) % 8;
                }
            }

            public void Ue(uint value)
            {
                var v = value + 1;
                var length = 0;
                for (var t = v; t > 1; t >>= 1) length++;
                Bits(0, length);
                Bits(v, length + 1);
            }

            public void Se(int value) => Ue(value <= 0 ? (uint)(-2 * value) : (uint)(2 * value - 1));

            public void Trailing()
            {
                Bits(1, 1);
                while (_bit != 0) Bits(0, 1);
            }

            public byte[] ToArray() => _bytes.ToArray();
        }

        /// <summary>Header byte plus the payload with emulation prevention bytes.</summary>
        private static byte[] Nal(int refIdc, int type, byte[] rbsp)
        {
            var nal = new List<byte>(rbsp.Length + rbsp.Length / 64 + 1) { (byte)((refIdc << 5) | type) };
            var zeros = 0;
            foreach (var b in rbsp)
            {
                if (zeros >= 2 && b <= 3)
                {
                    nal.Add(3);
                    zeros = 0;
                }
                nal.Add(b);
                zeros = b == 0 ? zeros + 1 : 0;
            }
            return nal.ToArray();
        }

        /// <summary>Baseline profile, level 1.0, QCIF, picture order count type 2.</summary>
        public static byte[] Sps()
        {
            var w = new BitWriter();
            w.Bits(66, 8); w.Bits(0xC0, 8); w.Bits(10, 8);
            w.Ue(0); w.Ue(0); w.Ue(2); w.Ue(1); w.Bits(0, 1);
            w.Ue(VideoWidth / 16 - 1); w.Ue(VideoHeight / 16 - 1);
            w.Bits(1, 1); w.Bits(1, 1); w.Bits(0, 1); w.Bits(0, 1);
            w.Trailing();
            return Nal(3, 7, w.ToArray());
        }

        public static byte[] Pps()
        {
            var w = new BitWriter();
            w.Ue(0); w.Ue(0); w.Bits(0, 1); w.Bits(0, 1); w.Ue(0); w.Ue(0); w.Ue(0);
            w.Bits(0, 1); w.Bits(0, 2); w.Se(0); w.Se(0); w.Se(0);
            w.Bits(1, 1); w.Bits(0, 1); w.Bits(0, 1);
            w.Trailing();
            return Nal(3, 8, w.ToArray());
        }

        /// <summary>An IDR slice of I_PCM macroblocks: a lit wall with a bar that moves with the frame number; each camera has its own tint.</summary>
        public static byte[] IdrSlice(int frame, int camera)
        {
            var w = new BitWriter();
            w.Ue(0); w.Ue(7); w.Ue(0); w.Bits(0, 4); w.Ue((uint)(frame & 0xFFFF));
            w.Bits(0, 1); w.Bits(0, 1); w.Se(0); w.Ue(1);
            var bar = frame * 4 % VideoWidth;
            for (var my = 0; my < VideoHeight / 16; my++)
                for (var mx = 0; mx < VideoWidth / 16; mx++)
                {
                    w.Ue(25);
                    while (!w.Aligned) w.Bits(0, 1);
                    for (var y = 0; y < 16; y++)
                        for (var x = 0; x < 16; x++)
                        {
                            var px = mx * 16 + x;
                            var py = my * 16 + y;
                            w.Bits((uint)(Math.Abs(px - bar) < 8 ? 220 : 40 + (px + py) / 3), 8);
                        }
                    for (var i = 0; i < 128; i++)
                        w.Bits((uint)(i < 64 ? 110 + my * 2 + camera * 30 : 140 + mx - camera * 30), 8);
                }
            w.Trailing();
            return Nal(3, 5, w.ToArray());
        }

        /// <summary>The RTP payloads of one NAL unit: itself, or FU-A fragments when it is too large.</summary>
        public static IEnumerable<byte[]> Packetize(byte[] nal)
        {
            if (nal.Length <= MaxRtpPayload)
            {
                yield return nal;
                yield break;
            }

            for (var offset = 1; offset < nal.Length; offset += MaxRtpPayload - 2)
            {
                var length = Math.Min(MaxRtpPayload - 2, nal.Length - offset);
                var fragment = new byte[length + 2];
                fragment[0] = (byte)((nal[0] & 0xE0) | 28);
                fragment[1] = (byte)((offset == 1 ? 0x80 : 0) | (offset + length == nal.Length ? 0x40 : 0) | (nal[0] & 0x1F));
                Array.Copy(nal, offset, fragment, 2, length);
                yield return fragment;
            }
        }
    }

    /// <summary>One RTP stream to one receiver on 127.0.0.1.</summary>
    public class RtpStream
    {
        private readonly UdpClient _socket;
        private readonly IPEndPoint _to;
        private readonly byte _payloadType;
        private readonly uint _ssrc;
        private ushort _sequence = (ushort)Random.Shared.Next();

        public RtpStream(UdpClient socket, IPEndPoint to, int payloadType, uint ssrc)
        {
            if (!IPAddress.IsLoopback(to.Address))
                throw new InvalidOperationException($"refusing to send RTP to {to}: only 127.0.0.1 is allowed");
            _socket = socket;
            _to = to;
            _payloadType = (byte)payloadType;
            _ssrc = ssrc;
        }

        public void Send(byte[] payload, uint timestamp, bool marker)
        {
            var packet = new byte[12 + payload.Length];
            packet[0] = 0x80;
            packet[1] = (byte)((marker ? 0x80 : 0) | _payloadType);
            packet[2] = (byte)(_sequence >> 8); packet[3] = (byte)_sequence;
            packet[4] = (byte)(timestamp >> 24); packet[5] = (byte)(timestamp >> 16); packet[6] = (byte)(timestamp >> 8); packet[7] = (byte)timestamp;
            packet[8] = (byte)(_ssrc >> 24); packet[9] = (byte)(_ssrc >> 16); packet[10] = (byte)(_ssrc >> 8); packet[11] = (byte)_ssrc;
            payload.CopyTo(packet, 12);
            _sequence++;
            _socket.Send(packet, packet.Length, _to);
        }
    }

    /// <summary>
    /// The door station's side of one call: an audio and a video socket on 127.0.0.1, a tone and a
    /// video stream sent to the app, and the app's audio written to a WAV file.
    /// </summary>
    public class MediaSession : IDisposable
    {
        private readonly UdpClient _audio = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly UdpClient _video = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private CancellationTokenSource _videoCts, _audioCts;
        private Media.WavWriter _recording;

        public int AudioPort => ((IPEndPoint)_audio.Client.LocalEndPoint).Port;
        public int VideoPort => ((IPEndPoint)_video.Client.LocalEndPoint).Port;
        /// <summary>Which camera the video shows (its index); the app can switch it during a call.</summary>
        public int Camera { get; set; }

        public uint AudioSsrc { get; } = (uint)Random.Shared.Next();
        public uint VideoSsrc { get; } = (uint)Random.Shared.Next();

        /// <summary>The SDP of this side: PCMU audio (sendrecv) and H.264 video (sendonly).</summary>
        public string Sdp(string sessionName, bool audio = true, bool video = true)
        {
            var id = DateTime.UtcNow.Ticks % 1000000000;
            var sdp = $"v=0\r\no=gateway {id} {id} IN IP4 127.0.0.1\r\ns={sessionName}\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n";
            if (audio)
                sdp += $"m=audio {AudioPort} RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\na=sendrecv\r\n";
            if (video)
                sdp += $"m=video {VideoPort} RTP/AVP {Media.H264PayloadType}\r\na=rtpmap:{Media.H264PayloadType} H264/90000\r\n" +
                       $"a=fmtp:{Media.H264PayloadType} packetization-mode=1;profile-level-id=42C00A\r\na=sendonly\r\n";
            return sdp;
        }

        public void SendVideo(IPEndPoint to)
        {
            var stream = new RtpStream(_video, to, Media.H264PayloadType, VideoSsrc);
            _videoCts?.Cancel();
            _videoCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
            var token = _videoCts.Token;
            Program.Log($"video: H.264 to {to}");
            Paced(200, token, frame =>
            {
                var timestamp = (uint)(frame * 18000);
                stream.Send(Media.Sps(), timestamp, false);
                stream.Send(Media.Pps(), timestamp, false);
                var fragments = new List<byte[]>(Media.Packetize(Media.IdrSlice(frame, Camera)));
                for (var i = 0; i < fragments.Count; i++)
                    stream.Send(fragments[i], timestamp, i == fragments.Count - 1);
            });
        }

        public void SendAudio(IPEndPoint to)
        {
            var stream = new RtpStream(_audio, to, 0, AudioSsrc);
            _audioCts?.Cancel();
            _audioCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
            Program.Log($"audio: PCMU tone to {to}");
            Paced(20, _audioCts.Token, packet =>
            {
                var payload = new byte[160];
                for (var i = 0; i < 160; i++)
                    payload[i] = Media.MuLawEncode(Media.ToneSample(packet * 160L + i, 0));
                stream.Send(payload, (uint)(packet * 160), packet == 0);
            });
        }

        /// <summary>Writes every PCMU packet that arrives on the audio socket to a WAV file.</summary>
        public void Record(string wavPath)
        {
            _recording = new Media.WavWriter(File.Create(wavPath));
            var token = _cts.Token;
            Program.Log($"audio: recording the app's audio to {wavPath}");
            new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var packet = _audio.Receive(ref from);
                        if (packet.Length <= 12 || (packet[1] & 0x7F) != 0) continue;
                        var start = 12 + (packet[0] & 0x0F) * 4;
                        var samples = new short[Math.Max(0, packet.Length - start)];
                        for (var i = 0; i < samples.Length; i++)
                            samples[i] = Media.MuLawDecode(packet[start + i]);
                        _recording.Write(samples, 0, samples.Length);
                    }
                    catch (Exception)
                    {
                        if (token.IsCancellationRequested) return;
                    }
                }
            }) { IsBackground = true, Name = "RTP record" }.Start();
        }

        public void StopVideo() => _videoCts?.Cancel();

        private static void Paced(int periodMs, CancellationToken token, Action<int> tick)
        {
            new Thread(() =>
            {
                var clock = Stopwatch.StartNew();
                for (var n = 0; !token.IsCancellationRequested; n++)
                {
                    try
                    {
                        tick(n);
                    }
                    catch (Exception e)
                    {
                        if (!token.IsCancellationRequested) Program.Log("RTP send stopped: " + e.Message);
                        return;
                    }
                    var wait = (n + 1) * periodMs - (int)clock.ElapsedMilliseconds;
                    if (wait > 0) token.WaitHandle.WaitOne(wait);
                }
            }) { IsBackground = true, Name = "RTP send" }.Start();
        }

        public void Dispose()
        {
            _cts.Cancel();
            _audio.Close();
            _video.Close();
            _recording?.Dispose();
            _recording = null;
        }
    }
}
