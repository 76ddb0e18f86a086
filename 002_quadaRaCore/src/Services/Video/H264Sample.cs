/*
 * Holds one coded slice together with the SPS and PPS it needs, plus the length of the start code
 * the slice carried.
 */
namespace quadaRa.Core.Services.Video
{
    public class H264Sample
    {
        public byte[] SequenceParameterSet { get; set; }
        public byte[] PictureParameterSet { get; set; }
        public byte[] Data { get; set; }
        public NalUnitStart Start { get; set; }

        /// <summary>
        /// True only when SPS, PPS and slice data are all set; H264SampleBuilder yields a sample
        /// only once this holds.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return SequenceParameterSet != null &&
                       PictureParameterSet != null &&
                       Data != null;
            }
        }
    }
}
