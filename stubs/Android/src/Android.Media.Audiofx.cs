// Stand-in for Android.Media.Audiofx of Mono.Android: the device's audio effects. LoudnessEnhancer
// raises the level of what the AudioTrack of its session plays; NoiseSuppressor and
// AcousticEchoCanceler are available and record whether they are enabled (the stand-in microphone's
// file needs neither).
using System.Linq;
using Java.Util;

namespace Android.Media.Audiofx
{
    /// <summary>
    /// Imitates Android's audio effects, whose enabled LoudnessEnhancers AudioTrack applies; the
    /// suppressor and canceler always report available and SetEnabled always returns 0, where a
    /// device may lack an effect or fail to enable it.
    /// </summary>
    public class AudioEffect : Java.Lang.Object
    {
        public static readonly UUID EffectTypeLoudnessEnhancer = TypeOf("LoudnessEnhancer");
        public static readonly UUID EffectTypeNs = TypeOf("NoiseSuppressor");
        public static readonly UUID EffectTypeAec = TypeOf("AcousticEchoCanceler");

        static UUID TypeOf(string name) => UUID.NameUUIDFromBytes(System.Text.Encoding.UTF8.GetBytes("effect type " + name));

        protected AudioEffect(int audioSession) { SessionId = audioSession; }

        internal int SessionId { get; }

        public bool Enabled { get; private set; }

        public static Descriptor[] QueryEffects() =>
            new[] { EffectTypeLoudnessEnhancer, EffectTypeNs, EffectTypeAec }.Select(type => new Descriptor(type)).ToArray();

        public virtual int SetEnabled(bool enabled)
        {
            Enabled = enabled;
            return 0;
        }

        public void Release() => Dispose();

        public sealed class Descriptor : Java.Lang.Object
        {
            internal Descriptor(UUID type) { Type = type; }

            public UUID Type { get; }
        }
    }

    public class LoudnessEnhancer : AudioEffect
    {
        public LoudnessEnhancer(int audioSession) : base(audioSession)
        {
            AudioEffects.Add(this);
        }

        /// <summary>The gain in millibels.</summary>
        public float TargetGain { get; private set; }

        public void SetTargetGain(int gainmB) => TargetGain = gainmB;

        protected override void Dispose(bool disposing) => AudioEffects.Remove(this);
    }

    public class NoiseSuppressor : AudioEffect
    {
        NoiseSuppressor(int audioSession) : base(audioSession) { }

        public static bool IsAvailable => true;

        public static NoiseSuppressor Create(int audioSession) => new NoiseSuppressor(audioSession);
    }

    public class AcousticEchoCanceler : AudioEffect
    {
        AcousticEchoCanceler(int audioSession) : base(audioSession) { }

        public static bool IsAvailable => true;

        public static AcousticEchoCanceler Create(int audioSession) => new AcousticEchoCanceler(audioSession);
    }
}
