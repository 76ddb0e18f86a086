namespace LanteVio.SIP.Codecs.H264
{
    /// <summary>
    /// H.264 NAL unit header fields: the type is the low five bits of the first byte.
    /// </summary>
    public static class H264Parse
    {
        public enum NalUnitTypes : byte
        {
            NALTypeSEI = 6,
            NALTypeSPS = 7,
            NALTypePPS = 8,
            NALTypeAUD = 9,
            /// <summary>RTP aggregation packet of several units (RFC 6184).</summary>
            NALTypeSTAPA = 24,
            /// <summary>RTP fragment of one unit (RFC 6184).</summary>
            NALTypeFUA = 28
        }

        internal static NalUnitTypes GetNalUnitType(byte header)
        {
            return (NalUnitTypes)(header & 0x1F);
        }
    }
}
