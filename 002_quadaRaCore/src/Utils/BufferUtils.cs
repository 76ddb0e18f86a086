/*
 * Array helpers for ring-buffer index wrapping, sub-array copies, prepending, and draining a
 * stream into bytes. Each copying helper allocates a new array and leaves its inputs unchanged.
 */
using System;
using System.IO;

namespace quadaRa.Core.Utils
{
    public static class BufferUtils
    {
        public static int RingBufferWrap(int index, int ringBufferSize)
        {
            // A size of zero means no wrapping, which also avoids a modulo by zero.
            if (ringBufferSize == 0)
                return index;
            // Negative indices count back from the end. With size 8, -1 gives 7, -9 gives 7, and
            // -8 gives 8, which recurses to 0.
            if (index < 0)
                return RingBufferWrap(ringBufferSize - Math.Abs(index) % ringBufferSize, ringBufferSize);
            return index % ringBufferSize;
        }

        public static int RingBufferWrap<T>(this T[] ringbuffer, int index)
        {
            return RingBufferWrap(index, ringbuffer.Length);
        }

        public static T[] SubArray<T>(this T[] arr, int start, int length)
        {
            var result = new T[length];
            Array.Copy(arr, start, result, 0, length);
            return result;
        }

        public static T[] SubArray<T>(this T[] arr, int start)
        {
            return arr.SubArray(start, arr.Length - start);
        }

        public static T[] ExtendStart<T>(this T[] arr, T[] toAdd)
        {
            var result = new T[arr.Length + toAdd.Length];
            // toAdd comes first, then arr: [3,4].ExtendStart([1,2]) gives [1,2,3,4].
            Array.Copy(toAdd, result, toAdd.Length);
            Array.Copy(arr, 0, result, toAdd.Length, arr.Length);
            return result;
        }

        /// <summary>
        /// Reads the rest of the stream.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            // Copies from the stream's current position to its end.
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// params lets the prefix bytes be passed one by one, as in data.ExtendStart(0x01, 0x02).
        /// </summary>
        public static byte[] ExtendStart(this byte[] arr, params byte[] toAdd)
        {
            return ExtendStart<byte>(arr, toAdd);
        }
    }
}
