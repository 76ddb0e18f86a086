namespace quadaRa.Core.Utils
{
    /// <summary>
    /// 16-bit linear PCM to G.711 mu-law.
    /// </summary>
    public static class MuLawEncoder
    {
        private const int Bias = 0x84;
        private const int Clip = 32635;

        public static byte MuLawEncode(short pcm)
        {
            int sample = pcm;
            var sign = (sample >> 8) & 0x80;
            if (sign != 0)
                sample = -sample;
            if (sample > Clip)
                sample = Clip;
            sample += Bias;

            // The exponent is the position of the highest set bit above bit 7.
            var exponent = 7;
            for (var mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1)
                exponent--;

            var mantissa = (sample >> (exponent + 3)) & 0x0F;
            return (byte)~(sign | (exponent << 4) | mantissa);
        }
    }
}
