/*
 * Adds a pointer-based read to the generic ring buffer, so floats can be copied straight into
 * unmanaged memory.
 */
namespace quadaRa.Core.Utils
{
    public class FloatRingBuffer : RingBuffer<float>
    {
        public FloatRingBuffer(int size) : base(size)
        {
        }

        /// <summary>
        /// Reads exactly count values without checking Count, advancing the read index each time; a
        /// non-positive count returns 0.
        /// </summary>
        public unsafe int Read(float* output, int count)
        {
            int i;
            for (i = 0; i < count; output[i++] = Read())
            {
            }

            return i;
        }
    }
}
