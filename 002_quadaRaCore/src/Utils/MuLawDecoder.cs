using System;

namespace quadaRa.Core.Utils
{
    /// <summary>
    /// G.711 mu-law to 16-bit linear PCM.
    /// </summary>
    public static class MuLawDecoder
    {
        private const int Bias = 0x84;

        public static short MuLawToLinearSample(byte muLaw)
        {
            // mu-law bytes are sent inverted: sign bit, 3 exponent bits, 4 mantissa bits.
            int value = ~muLaw & 0xFF;
            var exponent = (value >> 4) & 0x07;
            var mantissa = value & 0x0F;
            var magnitude = (((mantissa << 3) + Bias) << exponent) - Bias;
            return (short)((value & 0x80) != 0 ? -magnitude : magnitude);
        }

        /// <summary>
        /// Returns the sample in the range -1 to 1.
        /// </summary>
        public static float MuLawToLinearSampleFloat(byte muLaw)
        {
            return MuLawToLinearSample(muLaw) / 32768f;
        }

        /// <summary>
        /// Decodes every byte of src into two bytes of 16-bit little-endian PCM in dst, scaled by
        /// volume and clipped to the 16-bit range.
        /// </summary>
        public static void MuLawDecode(byte[] src, byte[] dst, float volume)
        {
            for (var i = 0; i < src.Length; i++)
            {
                var sample = (int)Math.Max(Math.Min(MuLawToLinearSample(src[i]) * volume, short.MaxValue), short.MinValue);
                dst[2 * i] = (byte)sample;
                dst[2 * i + 1] = (byte)(sample >> 8);
            }
        }
    }
}
