/*
 * A fixed-size circular buffer: writes overwrite the oldest slots once full, reads advance a
 * separate index, and Count is capped at Length. FixIndex wraps any integer onto a slot.
 */
using System;

namespace quadaRa.Core.Utils
{
    public class RingBuffer<T>
    {
        private volatile T[] _outputRingBuffer;
        private volatile int _outputRingBufferWriteIndex;
        private volatile int _outputRingBufferReadIndex;
        private volatile int _outputRingBufferDataCount;

        public RingBuffer(int size)
        {
            _outputRingBuffer = new T[size];
        }

        public T this[int i]
        {
            get => _outputRingBuffer[FixIndex(i)];
            set => _outputRingBuffer[FixIndex(i)]= value;
        }

        int FixIndex(int index)
        {
            if (index >= 0 && index < _outputRingBuffer.Length)
            {
                return index;
            }

            if (index < 0)
            {
                // Negative indices count back from the end: with Length 4, -1 gives 4 - 1 = 3, and
                // -4 gives 4 - 0 = 4, which the recursive call wraps to 0.
                return FixIndex(_outputRingBuffer.Length - Math.Abs(index) % _outputRingBuffer.Length);
            }

            return index % _outputRingBuffer.Length;
        }


        public int Write(params T[] values)
        {
            foreach (var value in values)
            {
                _outputRingBuffer[_outputRingBufferWriteIndex] = value;

                _outputRingBufferWriteIndex = FixIndex(_outputRingBufferWriteIndex + 1);
            }

            // Writing more than Length values keeps only the last Length. With Length 4, six
            // values move the write index two slots and return 4. The read index stays put.
            _outputRingBufferDataCount = Math.Min(_outputRingBufferDataCount + values.Length, _outputRingBuffer.Length);
            return Math.Min(values.Length, _outputRingBuffer.Length);
        }

        public int Write(T[] values, int offset, int count)
        {
            for (int i = offset; i < offset + count && i < values.Length; i++)
            {
                _outputRingBuffer[_outputRingBufferWriteIndex] = values[i];

                _outputRingBufferWriteIndex = FixIndex(_outputRingBufferWriteIndex + 1);
            }

            // Count grows only by the items actually copied: for a length-5 array with offset 3
            // and count 4, that is 2.
            _outputRingBufferDataCount = Math.Min(_outputRingBufferDataCount + count,
                Math.Min(_outputRingBufferDataCount + Math.Max(0, values.Length - offset), _outputRingBuffer.Length));
            return Math.Min(count, Math.Min(Math.Max(0, values.Length - offset), _outputRingBuffer.Length));
        }

        public T Read()
        {
            try
            {
                // The slot is returned before the finally block advances the read index and lowers
                // Count. Count stops at 0, so an empty buffer still yields the current slot.
                return this[_outputRingBufferReadIndex];
            }
            finally
            {
                _outputRingBufferReadIndex = FixIndex(_outputRingBufferReadIndex + 1);
                _outputRingBufferDataCount = Math.Max(0, _outputRingBufferDataCount - 1);
            }
        }

        public int Read(T[] output, int count = 0)
        {
            // A non-positive count fills the whole output array.
            if (count <= 0)
            {
                count = output.Length;
            }

            int i;
            for (i = 0; i < count; output[i++] = Read())
            {
            }

            return i;
        }

        public T[] Read(int count)
        {
            // The array is sized to Count, so it never reads past the stored items.
            T[] output = new T[Math.Min(count, Count)];
            Read(output, output.Length);
            return output;
        }

        public int Length => _outputRingBuffer.Length; 
        public int Count => _outputRingBufferDataCount;
        public int ReadIndex => _outputRingBufferReadIndex;
        public int WriteIndex => _outputRingBufferWriteIndex;

        public void Clear()
        {
            // Only slot contents are reset; the indices and Count keep their values.
            for (int i = 0; i < _outputRingBuffer.Length; i++)
            {
                _outputRingBuffer[i] = default;
            }
        }
    }
}
