// Stand-in for Android.Media (audio) of Mono.Android: AudioManager (mode, speaker, audio focus),
// AudioAttributes, AudioFormat, AudioFocusRequestClass, AudioTrack and MediaPlayer (write what they
// play, in real time, to WAV files in the sound/ folder of the app's data folder), and AudioRecord
// (the microphone: 8 kHz mono PCM16 from the WAV file AndroidHost.MicrophoneWav names, silence
// without one). MediaCodec is in MediaCodec.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.OS;

namespace Android.Media
{
    /// <summary>
    /// Imitates the audio part of Android.Media. AudioManager keeps a stack of focus listeners, and
    /// builders fill attributes, formats and focus requests. AudioTrack and MediaPlayer pace
    /// playback by the system tick count and append what they play to PCM16 WAV files through
    /// WavWriter. AudioTrack scales its samples by its volume and by the gain of each enabled
    /// LoudnessEnhancer that AudioEffects holds for its session. AudioRecord serves the file
    /// AndroidHost.MicrophoneWav names, converted by WavReader to mono at the asked rate, and zeros
    /// after its end or without one.
    /// </summary>
    public enum Mode { Normal = 0, Ringtone = 1, InCall = 2, InCommunication = 3 }

    public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

    public enum AudioFocus
    {
        None = 0, Gain = 1, GainTransient = 2, GainTransientMayDuck = 3, GainTransientExclusive = 4,
        Loss = -1, LossTransient = -2, LossTransientCanDuck = -3
    }

    public enum AudioFocusRequest { Failed = 0, Granted = 1, Delayed = 2 }

    public enum AudioUsageKind
    {
        Unknown = 0, Media = 1, VoiceCommunication = 2, VoiceCommunicationSignalling = 3, Alarm = 4,
        Notification = 5, NotificationRingtone = 6
    }

    public enum AudioContentType { Unknown = 0, Speech = 1, Music = 2, Movie = 3, Sonification = 4 }

    public enum Encoding { Default = 1, Pcm16bit = 2, Pcm8bit = 3 }

    [Flags]
    public enum ChannelOut { Default = 1, Mono = 4, Stereo = 12 }

    [Flags]
    public enum ChannelIn { Default = 1, Stereo = 12, Mono = 16 }

    public enum AudioTrackMode { Static = 0, Stream = 1 }

    public enum PlayState { Stopped = 1, Paused = 2, Playing = 3 }

    public enum AudioSource { Default = 0, Mic = 1, VoiceCall = 4, VoiceRecognition = 6, VoiceCommunication = 7 }

    public enum RecordState { Stopped = 1, Recording = 3 }

    public enum State { Uninitialized = 0, Initialized = 1 }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes() { }

        public AudioUsageKind Usage { get; private set; }

        public AudioContentType ContentType { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly AudioAttributes _attributes = new AudioAttributes();

            public Builder SetUsage(AudioUsageKind usage)
            {
                _attributes.Usage = usage;
                return this;
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                _attributes.ContentType = contentType;
                return this;
            }

            public AudioAttributes Build() => _attributes;
        }
    }

    public sealed class AudioFormat : Java.Lang.Object
    {
        AudioFormat() { }

        public Encoding Encoding { get; private set; } = Encoding.Pcm16bit;

        public ChannelOut ChannelMask { get; private set; } = ChannelOut.Mono;

        /// <summary>
        /// A builder here starts from PCM16, mono and 8000 Hz; Android's AudioFormat.Builder leaves
        /// the sample rate unspecified until it is set.
        /// </summary>
        public int SampleRate { get; private set; } = 8000;

        public int ChannelCount => ChannelMask == ChannelOut.Stereo ? 2 : 1;

        public sealed class Builder : Java.Lang.Object
        {
            readonly AudioFormat _format = new AudioFormat();

            public Builder SetEncoding(Encoding encoding)
            {
                _format.Encoding = encoding;
                return this;
            }

            public Builder SetChannelMask(ChannelOut channelMask)
            {
                _format.ChannelMask = channelMask;
                return this;
            }

            public Builder SetSampleRate(int sampleRate)
            {
                _format.SampleRate = sampleRate;
                return this;
            }

            public AudioFormat Build() => _format;
        }
    }

    public sealed class AudioFocusRequestClass : Java.Lang.Object
    {
        AudioFocusRequestClass() { }

        public AudioFocus FocusGain { get; private set; }

        public AudioAttributes AudioAttributes { get; private set; }

        internal AudioManager.IOnAudioFocusChangeListener Listener { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly AudioFocusRequestClass _request = new AudioFocusRequestClass();

            public Builder(AudioFocus focusGain) { _request.FocusGain = focusGain; }

            public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener)
            {
                _request.Listener = listener;
                return this;
            }

            public Builder SetAudioAttributes(AudioAttributes attributes)
            {
                _request.AudioAttributes = attributes;
                return this;
            }

            public AudioFocusRequestClass Build() => _request;
        }
    }

    /// <summary>
    /// The audio service: audio mode, speakerphone and audio focus. A new focus holder takes focus
    /// from the previous one (told Loss); abandoning hands it back (told Gain).
    /// </summary>
    public sealed class AudioManager : Java.Lang.Object
    {
        readonly List<IOnAudioFocusChangeListener> _focusStack = new List<IOnAudioFocusChangeListener>();

        internal AudioManager() { }

        public Mode Mode { get; set; }

        public bool SpeakerphoneOn { get; set; }

        /// <summary>
        /// Always grants and ignores streamType and durationHint. Android can refuse or delay a
        /// request, and for a transient hint it tells the previous holder LossTransient or
        /// LossTransientCanDuck rather than Loss.
        /// </summary>
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener listener, Stream streamType, AudioFocus durationHint) => Request(listener);

        public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest) => Request(focusRequest.Listener);

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener listener) => Abandon(listener);

        public AudioFocusRequest AbandonAudioFocusRequest(AudioFocusRequestClass focusRequest) => Abandon(focusRequest.Listener);

        AudioFocusRequest Request(IOnAudioFocusChangeListener listener)
        {
            IOnAudioFocusChangeListener previous;
            lock (_focusStack)
            {
                previous = _focusStack.LastOrDefault();
                _focusStack.Remove(listener);
                _focusStack.Add(listener);
            }
            if (previous != null && previous != listener) previous.OnAudioFocusChange(AudioFocus.Loss);
            return AudioFocusRequest.Granted;
        }

        AudioFocusRequest Abandon(IOnAudioFocusChangeListener listener)
        {
            IOnAudioFocusChangeListener next = null;
            lock (_focusStack)
            {
                var wasHolder = _focusStack.LastOrDefault() == listener;
                _focusStack.Remove(listener);
                if (wasHolder) next = _focusStack.LastOrDefault();
            }
            next?.OnAudioFocusChange(AudioFocus.Gain);
            return AudioFocusRequest.Granted;
        }

        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }
    }

    /// <summary>
    /// A WAV file being written: PCM16, header sizes kept up to date after each write.
    /// </summary>
    sealed class WavWriter : IDisposable
    {
        static int _counter;
        readonly FileStream _file;
        long _dataBytes;

        internal WavWriter(string prefix, int sampleRate, int channels)
        {
            Path = System.IO.Path.Combine(AndroidHost.Folder("sound"), $"{prefix}-{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref _counter)}.wav");
            _file = new FileStream(Path, FileMode.Create, FileAccess.Write, FileShare.Read);
            var header = new BinaryWriter(_file);
            header.Write("RIFF"u8.ToArray());
            header.Write(36);
            header.Write("WAVEfmt "u8.ToArray());
            header.Write(16);
            header.Write((short)1);
            header.Write((short)channels);
            header.Write(sampleRate);
            header.Write(sampleRate * channels * 2);
            header.Write((short)(channels * 2));
            header.Write((short)16);
            header.Write("data"u8.ToArray());
            header.Write(0);
            header.Flush();
        }

        internal string Path { get; }

        internal void Write(short[] samples, int offset, int count)
        {
            var bytes = new byte[count * 2];
            Buffer.BlockCopy(samples, offset * 2, bytes, 0, bytes.Length);
            lock (_file)
            {
                if (!_file.CanWrite) return;
                _file.Seek(0, SeekOrigin.End);
                _file.Write(bytes);
                _dataBytes += bytes.Length;
                _file.Seek(4, SeekOrigin.Begin);
                _file.Write(BitConverter.GetBytes((int)(36 + _dataBytes)));
                _file.Seek(40, SeekOrigin.Begin);
                _file.Write(BitConverter.GetBytes((int)_dataBytes));
                _file.Flush();
            }
        }

        public void Dispose()
        {
            lock (_file) _file.Dispose();
        }
    }

    /// <summary>
    /// Reads WAV files (PCM 8/16 bit, A-law, mu-law) to 16-bit samples.
    /// </summary>
    static class WavReader
    {
        internal static (int sampleRate, int channels, short[] samples) Read(byte[] wav)
        {
            if (wav.Length < 12 || System.Text.Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new Java.IO.IOException("not a WAV file");
            int format = 0, channels = 0, rate = 0, bits = 0, pos = 12;
            while (pos + 8 <= wav.Length)
            {
                var id = System.Text.Encoding.ASCII.GetString(wav, pos, 4);
                var size = BitConverter.ToInt32(wav, pos + 4);
                var body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(wav, body);
                    channels = BitConverter.ToInt16(wav, body + 2);
                    rate = BitConverter.ToInt32(wav, body + 4);
                    bits = BitConverter.ToInt16(wav, body + 14);
                    if (format == 0xfffe && size >= 26) format = BitConverter.ToInt16(wav, body + 24);
                }
                else if (id == "data")
                {
                    var length = Math.Min(size, wav.Length - body);
                    short[] samples = (format, bits) switch
                    {
                        (1, 16) => Enumerable.Range(0, length / 2).Select(i => BitConverter.ToInt16(wav, body + 2 * i)).ToArray(),
                        (1, 8) => Enumerable.Range(0, length).Select(i => (short)((wav[body + i] - 128) << 8)).ToArray(),
                        (6, 8) => Enumerable.Range(0, length).Select(i => ALaw(wav[body + i])).ToArray(),
                        (7, 8) => Enumerable.Range(0, length).Select(i => MuLaw(wav[body + i])).ToArray(),
                        _ => throw new Java.IO.IOException($"unsupported WAV format {format}/{bits} bit")
                    };
                    return (rate, Math.Max(1, channels), samples);
                }
                pos = body + size + (size & 1);
            }
            throw new Java.IO.IOException("WAV file without data");
        }

        static short MuLaw(byte value)
        {
            value = (byte)~value;
            var magnitude = (((value & 0x0f) << 3) + 0x84) << ((value & 0x70) >> 4);
            return (short)((value & 0x80) != 0 ? 0x84 - magnitude : magnitude - 0x84);
        }

        static short ALaw(byte value)
        {
            value ^= 0x55;
            var exponent = (value & 0x70) >> 4;
            var magnitude = ((value & 0x0f) << 4) + 8;
            if (exponent != 0) magnitude = (magnitude + 0x100) << (exponent - 1);
            return (short)((value & 0x80) != 0 ? magnitude : -magnitude);
        }

        /// <summary>
        /// Mono samples at the given rate: the first channel, resampled by nearest sample.
        /// </summary>
        internal static short[] ToMono(short[] samples, int channels, int fromRate, int toRate)
        {
            var frames = samples.Length / channels;
            var count = (int)((long)frames * toRate / fromRate);
            var result = new short[count];
            for (var i = 0; i < count; i++) result[i] = samples[(int)((long)i * fromRate / toRate) * channels];
            return result;
        }
    }

    /// <summary>
    /// Plays PCM audio: what is written is played in real time (a write blocks while the buffer is
    /// full) into a WAV file in the sound/ folder, with the track's volume and any loudness
    /// enhancer of its session applied.
    /// </summary>
    public class AudioTrack : Java.Lang.Object
    {
        static int _nextSessionId = 1;

        readonly int _channels;
        readonly int _bufferFrames;
        readonly bool _pcm8;
        WavWriter _wav;
        long _framesWritten;
        long _startedAt;
        long _framesAtStart;
        float _volume = 1;

        /// <summary>
        /// The attributes and the mode are ignored, so a Static track behaves like a Stream track.
        /// </summary>
        public AudioTrack(AudioAttributes attributes, AudioFormat format, int bufferSizeInBytes, AudioTrackMode mode, int sessionId)
            : this(format.SampleRate, format.ChannelCount, format.Encoding, bufferSizeInBytes, sessionId)
        {
        }

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
            : this(sampleRateInHz, channelConfig == ChannelOut.Stereo ? 2 : 1, audioFormat, bufferSizeInBytes, 0)
        {
        }

        AudioTrack(int sampleRate, int channels, Encoding encoding, int bufferSizeInBytes, int sessionId)
        {
            SampleRate = sampleRate;
            _channels = channels;
            _pcm8 = encoding == Encoding.Pcm8bit;
            _bufferFrames = Math.Max(1, bufferSizeInBytes / (channels * (_pcm8 ? 1 : 2)));
            AudioSessionId = sessionId > 0 ? sessionId : Interlocked.Increment(ref _nextSessionId);
        }

        public static float MaxVolume => 1.0f;

        /// <summary>
        /// Gives a fixed 40 ms of audio rather than a size the device reports: 8000 Hz mono PCM16
        /// gives 8000 / 25 * 1 * 2 = 640 bytes.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat) =>
            sampleRateInHz / 25 * (channelConfig == ChannelOut.Stereo ? 2 : 1) * (audioFormat == Encoding.Pcm8bit ? 1 : 2);

        public int SampleRate { get; }

        public int AudioSessionId { get; }

        public PlayState PlayState { get; private set; } = PlayState.Stopped;

        /// <summary>Stand-in: the WAV file the track plays into (null before the first write).</summary>
        public string WavPath => _wav?.Path;

        /// <summary>
        /// The frames played so far.
        /// </summary>
        public int PlaybackHeadPosition
        {
            get
            {
                lock (this)
                {
                    if (PlayState != PlayState.Playing) return (int)Math.Min(_framesWritten, _framesAtStart);
                    var played = _framesAtStart + (Environment.TickCount64 - _startedAt) * SampleRate / 1000;
                    return (int)Math.Min(_framesWritten, played);
                }
            }
        }

        public int SetVolume(float gain)
        {
            _volume = Math.Clamp(gain, 0, MaxVolume);
            return 0;
        }

        /// <summary>
        /// Both channels get the louder of the two gains; Android applies the left and right gains
        /// separately.
        /// </summary>
        public int SetStereoVolume(float leftGain, float rightGain) => SetVolume(Math.Max(leftGain, rightGain));

        public void Play()
        {
            lock (this)
            {
                if (IsDisposed) throw new Java.Lang.IllegalStateException("play() called on uninitialized AudioTrack.");
                _framesAtStart = PlaybackHeadPosition;
                _startedAt = Environment.TickCount64;
                PlayState = PlayState.Playing;
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (IsDisposed) throw new Java.Lang.IllegalStateException("stop() called on uninitialized AudioTrack.");
                _framesAtStart = _framesWritten;
                PlayState = PlayState.Stopped;
            }
        }

        public void Release() => Dispose();

        public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            var samples = _pcm8
                ? Enumerable.Range(offsetInBytes, sizeInBytes).Select(i => (short)((audioData[i] - 128) << 8)).ToArray()
                : Enumerable.Range(0, sizeInBytes / 2).Select(i => BitConverter.ToInt16(audioData, offsetInBytes + 2 * i)).ToArray();
            var written = Write(samples, 0, samples.Length);
            return written < 0 ? written : sizeInBytes;
        }

        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (IsDisposed) return -3;
            var frames = sizeInShorts / _channels;
            // A full buffer waits until the played position has made room.
            while (PlayState == PlayState.Playing && _framesWritten + frames - PlaybackHeadPosition > Math.Max(_bufferFrames, frames))
            {
                Thread.Sleep(5);
                if (IsDisposed) return -3;
            }
            var gain = _volume * AudioEffects.LoudnessGain(AudioSessionId);
            var samples = new short[sizeInShorts];
            for (var i = 0; i < sizeInShorts; i++)
                samples[i] = (short)Math.Clamp(audioData[offsetInShorts + i] * gain, short.MinValue, short.MaxValue);
            lock (this)
            {
                if (IsDisposed) return -3;
                _wav ??= new WavWriter("audiotrack", SampleRate, _channels);
                _wav.Write(samples, 0, samples.Length);
                _framesWritten += frames;
            }
            return sizeInShorts;
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                PlayState = PlayState.Stopped;
                _wav?.Dispose();
            }
        }
    }

    /// <summary>
    /// The sessions' audio effects that change what a track plays (LoudnessEnhancer).
    /// </summary>
    static class AudioEffects
    {
        static readonly List<Audiofx.LoudnessEnhancer> Enhancers = new List<Audiofx.LoudnessEnhancer>();

        internal static void Add(Audiofx.LoudnessEnhancer enhancer)
        {
            lock (Enhancers) Enhancers.Add(enhancer);
        }

        internal static void Remove(Audiofx.LoudnessEnhancer enhancer)
        {
            lock (Enhancers) Enhancers.Remove(enhancer);
        }

        internal static float LoudnessGain(int sessionId)
        {
            lock (Enhancers)
                return Enhancers.Where(e => e.SessionId == sessionId && e.Enabled)
                    .Aggregate(1f, (gain, e) => gain * MathF.Pow(10, e.TargetGain / 2000f));
        }
    }

    /// <summary>
    /// The microphone: 8 kHz (or any rate asked for) mono PCM16 read from the WAV file that
    /// AndroidHost.MicrophoneWav names, in real time; silence after its end or without one.
    /// </summary>
    public class AudioRecord : Java.Lang.Object
    {
        static int _nextSessionId = 1000;

        short[] _source = new short[0];
        long _framesRead;
        long _startedAt;

        /// <summary>
        /// The source, channel configuration, encoding and buffer size are ignored. The record is
        /// always Initialized, and Read gives mono PCM16 at the asked rate, where Android can leave
        /// a record Uninitialized for parameters the device does not support.
        /// </summary>
        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            SampleRate = sampleRateInHz;
            AudioSessionId = Interlocked.Increment(ref _nextSessionId);
            State = State.Initialized;
        }

        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) =>
            sampleRateInHz / 25 * (channelConfig == ChannelIn.Stereo ? 2 : 1) * (audioFormat == Encoding.Pcm8bit ? 1 : 2);

        public int SampleRate { get; }

        public int AudioSessionId { get; }

        public State State { get; private set; }

        public RecordState RecordingState { get; private set; } = RecordState.Stopped;

        public void StartRecording()
        {
            if (State != State.Initialized) throw new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord.");
            var wav = AndroidHost.MicrophoneWav;
            if (!string.IsNullOrEmpty(wav))
            {
                try
                {
                    var (rate, channels, samples) = WavReader.Read(File.ReadAllBytes(wav));
                    _source = WavReader.ToMono(samples, channels, rate, SampleRate);
                }
                catch (Exception e) when (e is IOException || e is Java.IO.IOException || e is UnauthorizedAccessException)
                {
                    Android.Util.Log.Error("AudioRecord", $"microphone file {wav}: {e.Message}; recording silence");
                }
            }
            lock (this)
            {
                _framesRead = 0;
                _startedAt = Environment.TickCount64;
                RecordingState = RecordState.Recording;
            }
        }

        /// <summary>
        /// Blocks until the samples asked for have been recorded.
        /// </summary>
        public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (RecordingState != RecordState.Recording) return -3;
            long first;
            lock (this)
            {
                first = _framesRead;
                _framesRead += sizeInShorts;
            }
            var due = _startedAt + (first + sizeInShorts) * 1000 / SampleRate;
            var wait = due - Environment.TickCount64;
            if (wait > 0) Thread.Sleep((int)wait);
            for (var i = 0; i < sizeInShorts; i++)
                audioData[offsetInShorts + i] = first + i < _source.Length ? _source[first + i] : (short)0;
            return sizeInShorts;
        }

        public void Stop()
        {
            if (State != State.Initialized) throw new Java.Lang.IllegalStateException("stop() called on an uninitialized AudioRecord.");
            RecordingState = RecordState.Stopped;
        }

        public void Release() => Dispose();

        protected override void Dispose(bool disposing)
        {
            RecordingState = RecordState.Stopped;
            State = State.Uninitialized;
        }
    }

    /// <summary>
    /// Plays a WAV file (from an asset or a path) in real time into a WAV file in the sound/ folder;
    /// reports its position and duration, loops, and raises Completion on the looper it was
    /// created on (the main looper from other threads).
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        const int TickMillis = 20;
        readonly Handler _handler = new Handler(Looper.MyLooper() ?? Looper.MainLooper);
        byte[] _data;
        short[] _samples;
        int _sampleRate;
        int _channels;
        long _frame;
        long _startedAt;
        long _frameAtStart;
        int _run;
        bool _prepared;
        WavWriter _wav;
        float _volume = 1;

        public event EventHandler Completion;

        public bool Looping { get; set; }

        public bool IsPlaying { get; private set; }

        /// <summary>Stand-in: the WAV file the player plays into (null before it starts).</summary>
        public string WavPath { get; private set; }

        public int Duration => _prepared ? (int)(_samples.Length / _channels * 1000L / _sampleRate) : -1;

        public int CurrentPosition
        {
            get { lock (this) return _prepared ? (int)(Frame() * 1000 / _sampleRate) : 0; }
        }

        long Frame() => IsPlaying ? Math.Min(_samples.Length / _channels, _frameAtStart + (Environment.TickCount64 - _startedAt) * _sampleRate / 1000) : _frame;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            using var file = File.OpenRead(fd.Path);
            file.Seek(offset, SeekOrigin.Begin);
            _data = new byte[length];
            file.ReadExactly(_data);
        }

        public void SetDataSource(string path) => _data = File.ReadAllBytes(path);

        /// <summary>
        /// The louder of the two volumes is used for every channel; Android sets the left and right
        /// volumes separately.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume) => _volume = Math.Clamp(Math.Max(leftVolume, rightVolume), 0, 1);

        /// <summary>
        /// Only WAV data that WavReader can read is accepted (PCM 8 or 16 bit, A-law, mu-law);
        /// Android's MediaPlayer also plays compressed formats such as MP3 and AAC.
        /// </summary>
        public void Prepare()
        {
            if (_data == null) throw new Java.Lang.IllegalStateException("prepare() without a data source");
            (_sampleRate, _channels, _samples) = WavReader.Read(_data);
            _frame = 0;
            _prepared = true;
        }

        public void Start()
        {
            lock (this)
            {
                if (!_prepared) throw new Java.Lang.IllegalStateException("start() called in an invalid state");
                if (IsPlaying) return;
                if (_frame >= _samples.Length / _channels) _frame = 0;
                if (_wav == null)
                {
                    _wav = new WavWriter("mediaplayer", _sampleRate, _channels);
                    WavPath = _wav.Path;
                }
                _frameAtStart = _frame;
                _startedAt = Environment.TickCount64;
                IsPlaying = true;
                var run = ++_run;
                new Thread(() => Play(run)) { IsBackground = true, Name = "MediaPlayer" }.Start();
            }
        }

        void Play(int run)
        {
            long written = _frame;
            while (true)
            {
                Thread.Sleep(TickMillis);
                bool completed;
                lock (this)
                {
                    if (run != _run) return;
                    var now = Frame();
                    if (now > written)
                    {
                        var slice = _samples.Skip((int)written * _channels).Take((int)(now - written) * _channels)
                            .Select(s => (short)(s * _volume)).ToArray();
                        _wav.Write(slice, 0, slice.Length);
                        written = now;
                    }
                    completed = now >= _samples.Length / _channels;
                    if (completed && Looping)
                    {
                        _frameAtStart = written = 0;
                        _startedAt = Environment.TickCount64;
                        continue;
                    }
                    if (completed)
                    {
                        _frame = now;
                        IsPlaying = false;
                        _run++;
                    }
                }
                if (completed)
                {
                    _handler.Post(() => Completion?.Invoke(this, EventArgs.Empty));
                    return;
                }
            }
        }

        public void Pause()
        {
            lock (this)
            {
                _frame = Frame();
                IsPlaying = false;
                _run++;
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (!_prepared) throw new Java.Lang.IllegalStateException("stop() called in an invalid state");
                Pause();
                _prepared = false;
                _wav?.Dispose();
                _wav = null;
            }
        }

        public void Reset()
        {
            lock (this)
            {
                Pause();
                _prepared = false;
                _data = null;
                _wav?.Dispose();
                _wav = null;
            }
        }

        public void Release() => Dispose();

        protected override void Dispose(bool disposing) => Reset();
    }
}
