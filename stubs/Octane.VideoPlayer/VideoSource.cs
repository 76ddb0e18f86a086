// Stand-in for the Octane video player's VideoSource: a video given by URI or by a stream factory.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public abstract class VideoSource
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static VideoSource FromUri(Uri uri) => new UriVideoSource(uri);

        /// <summary>
        /// format names the container, such as "MP4".
        /// </summary>
        public static VideoSource FromStream(Func<Stream> stream, string format) => new StreamVideoSource(stream, format);

        /// <summary>
        /// Reads the whole video, as the player does before it reports Prepared.
        /// </summary>
        internal abstract Task<byte[]> ReadAsync();

        private sealed class UriVideoSource : VideoSource
        {
            private readonly Uri _uri;

            public UriVideoSource(Uri uri)
            {
                _uri = uri;
            }

            internal override Task<byte[]> ReadAsync() =>
                _uri.IsFile ? File.ReadAllBytesAsync(_uri.LocalPath) : Http.GetByteArrayAsync(_uri);
        }

        private sealed class StreamVideoSource : VideoSource
        {
            private readonly Func<Stream> _stream;
            private readonly string _format;

            public StreamVideoSource(Func<Stream> stream, string format)
            {
                _stream = stream;
                _format = format;
            }

            internal override async Task<byte[]> ReadAsync()
            {
                using var stream = _stream();
                using var copy = new MemoryStream();
                await stream.CopyToAsync(copy);
                return copy.ToArray();
            }
        }
    }
}
