/*
 * Reads SIP messages one at a time from a byte stream, in a blocking or an async form. Bytes
 * collect in a fixed buffer until the blank line that ends the header block is found. The headers
 * are then decoded as UTF-8 and parsed, and the body is read to the length the headers give. Bytes
 * past the current message stay at the start of the buffer for the next call, so messages sent
 * back to back are kept. A closed stream yields null, and a header block or body larger than the
 * buffer throws.
 */
using System;
using System.Text;
using System.IO;
using System.Threading.Tasks;

namespace LanteVio.Protocols.SIP
{
    public class SIPStreamReader
    {
        /// <summary>
        /// CR LF CR LF, the empty line that ends a SIP header block.
        /// </summary>
        private static readonly byte[] _Seperator = { 13, 10, 13, 10 };

        private readonly Stream _Stream;
        private readonly byte[] _Buffer;
        /// <summary>
        /// Number of valid, not yet consumed bytes at the start of _Buffer.
        /// </summary>
        private int _Readed;
        public SIPStreamReader(Stream stream, int maxPacketSize = 4096)
        {
            _Stream = stream;
            _Buffer = new byte[maxPacketSize];
        }
        public async Task<SIPMessage> ReadMessageAsync()
        {
            int seperatorPos;
            string data;

            while (true)
            {
                seperatorPos = FindSeperator();
                if (seperatorPos == 0)
                {
                    // An empty header block, such as a bare CRLFCRLF keep-alive, is skipped.
                    ConsumeFromBuffer(_Seperator.Length);
                    continue;
                }
                if (seperatorPos != -1)
                    break;

                // A full buffer with no separator means the header block can't fit; a read with no
                // free space would return 0 and look like a closed stream.
                if (_Readed == _Buffer.Length)
                    throw new ApplicationException("sip message is larger than the maximum supported packet size");

                // Reads as much as fits, so the buffer may already hold part or all of the body
                // and of following messages.
                var read = await _Stream.ReadAsync(_Buffer, _Readed, _Buffer.Length - _Readed);
                if (read == 0) //connection closed?
                {
                    return null;
                }
                _Readed += read;
            }

            data = Encoding.UTF8.GetString(_Buffer, 0, seperatorPos);
            var message = SIPMessage.ParseHeader(data);
            // Example: with 120 bytes buffered and the separator at 80, 84 bytes are consumed and
            // the remaining 36 move to the front.
            ConsumeFromBuffer(seperatorPos + _Seperator.Length);

            if (message.ContentLength > 0)
            {
                if (message.ContentLength > _Buffer.Length)
                    throw new ApplicationException("sip message body is larger than the maximum supported packet size");


                // Body bytes already buffered count toward the body. Each read asks only for the
                // missing count, so no bytes of the next message are taken. Example: with
                // ContentLength 50 and 36 bytes buffered, at most 14 more are read.
                while (_Readed < message.ContentLength)
                {
                    var read = await _Stream.ReadAsync(_Buffer, _Readed, message.ContentLength - _Readed);
                    if (read == 0) //connection closed?
                    {
                        return null;
                    }
                    _Readed += read;
                }
                // ContentLength counts bytes, so the body is decoded from exactly that many bytes.
                message.Body = Encoding.UTF8.GetString(_Buffer, 0, message.ContentLength);
                ConsumeFromBuffer(message.ContentLength);
            }

            return message;
        }
        /// <summary>
        /// Blocking form of ReadMessageAsync, with the same buffering and size limits.
        /// </summary>
        public SIPMessage ReadMessage()
        {
            int seperatorPos;
            string data;

            while (true)
            {
                seperatorPos = FindSeperator();
                if (seperatorPos == -1)
                {
                    if (_Readed == _Buffer.Length)
                        throw new ApplicationException("sip message is larger than the maximum supported packet size");

                    var read = _Stream.Read(_Buffer, _Readed, _Buffer.Length - _Readed);
                    if (read == 0) //connection closed?
                    {
                        return null;
                    }
                    _Readed += read;
                    continue;
                }

                data = Encoding.UTF8.GetString(_Buffer, 0, seperatorPos);
                ConsumeFromBuffer(seperatorPos + _Seperator.Length);

                // An empty header block, such as a bare CRLFCRLF keep-alive, is skipped here, as in
                // the async version.
                if (data.Length > 0)
                    break;
            }

            var message = SIPMessage.ParseHeader(data);

            if (message.ContentLength > 0)
            {
                if (message.ContentLength > _Buffer.Length)
                    throw new ApplicationException("sip message body is larger than the maximum supported packet size");


                while (_Readed < message.ContentLength)
                {
                    var read = _Stream.Read(_Buffer, _Readed, message.ContentLength - _Readed);
                    if (read == 0) //connection closed?
                    {
                        return null;
                    }
                    _Readed += read;
                }
                message.Body = Encoding.UTF8.GetString(_Buffer, 0, message.ContentLength);
                ConsumeFromBuffer(message.ContentLength);
            }

            return message;
        }

        /// <summary>
        /// Drops length bytes from the front and shifts the rest down; when nothing is left, no
        /// copy is needed.
        /// </summary>
        private void ConsumeFromBuffer(int length)
        {
            _Readed -= length;
            if (_Readed == 0)
                return;
            Buffer.BlockCopy(_Buffer, length, _Buffer, 0, _Readed);
        }
        /// <summary>
        /// Returns the index of the separator's first byte, which is also the header length, or -1
        /// when no separator is found in the valid bytes. Example: for A followed by CR LF CR LF,
        /// the match completes at index 4 and the method returns 1.
        /// </summary>
        private int FindSeperator()
        {
            int hit = 0;
            for (int i = 0; i < _Readed; i++)
            {
                if (_Buffer[i] == _Seperator[hit])
                {
                    hit++;
                    if (hit == _Seperator.Length)
                        return i - _Seperator.Length + 1;
                }
                else
                {
                    if (hit > 1)
                        i -= (hit - 1);
                    hit = 0;
                }
            }
            return -1;
        }
    }
}
