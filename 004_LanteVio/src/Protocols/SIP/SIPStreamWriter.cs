/*
 * Writes whole serialized SIP messages to a stream, in a blocking and an async form, with flushing
 * left to a separate call.
 */
using System.IO;
using System.Threading.Tasks;

namespace LanteVio.Protocols.SIP
{
    public class SIPStreamWriter
    {
        private readonly Stream _Stream;
        public SIPStreamWriter(Stream stream)
        {
            _Stream = stream;
        }
        /// <summary>
        /// The message is serialized with ToData and written in one call; a buffering stream sends
        /// nothing until it is flushed.
        /// </summary>
        public void WriteMessage(SIPMessage message)
        {
            var data = message.ToData();
            _Stream.Write(data, 0, data.Length);
        }
        public void Flush()
        {
            _Stream.Flush();
        }

        public async Task WriteMessageAsync(SIPMessage message)
        {
            var data = message.ToData();
            await _Stream.WriteAsync(data, 0, data.Length);
        }
        public async Task FlushAsync()
        {
            await _Stream.FlushAsync();
        }
    }
}
