// Stand-in part of the Octane video player: reads a video's length from the movie header ("mvhd")
// of an MP4 file, as a player does when it prepares the video.
using System;
using System.Buffers.Binary;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    internal static class Mp4
    {
        /// <summary>
        /// The length given by the movie header, or null when the data holds no MP4 movie.
        /// </summary>
        public static TimeSpan? ReadDuration(byte[] data)
        {
            var boxes = data.AsSpan();
            while (boxes.Length >= 8)
            {
                var size = (long)BinaryPrimitives.ReadUInt32BigEndian(boxes);
                var type = System.Text.Encoding.ASCII.GetString(boxes.Slice(4, 4));
                var header = 8;
                if (size == 1 && boxes.Length >= 16)
                {
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(boxes.Slice(8));
                    header = 16;
                }
                else if (size == 0)
                {
                    size = boxes.Length;
                }

                if (size < header || size > boxes.Length)
                    return null;

                var body = boxes.Slice(header, (int)size - header);
                if (type == "moov")
                    return ReadMovieHeader(body);

                boxes = boxes.Slice((int)size);
            }

            return null;
        }

        private static TimeSpan? ReadMovieHeader(ReadOnlySpan<byte> moov)
        {
            while (moov.Length >= 8)
            {
                var size = (int)BinaryPrimitives.ReadUInt32BigEndian(moov);
                if (size < 8 || size > moov.Length)
                    return null;

                if (System.Text.Encoding.ASCII.GetString(moov.Slice(4, 4)) == "mvhd")
                {
                    var body = moov.Slice(8, size - 8);
                    // Version 1 headers hold 64-bit times; version 0 headers 32-bit ones.
                    uint timescale;
                    ulong duration;
                    if (body[0] == 1)
                    {
                        timescale = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(20));
                        duration = BinaryPrimitives.ReadUInt64BigEndian(body.Slice(24));
                    }
                    else
                    {
                        timescale = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(12));
                        duration = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(16));
                    }

                    return timescale == 0 ? null : TimeSpan.FromSeconds((double)duration / timescale);
                }

                moov = moov.Slice(size);
            }

            return null;
        }
    }
}
