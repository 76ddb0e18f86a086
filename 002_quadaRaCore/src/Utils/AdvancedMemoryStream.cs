/*
 * A first-in, first-out byte buffer built on one MemoryStream. Writers append at the write index
 * and readers consume from the read index, so Length is the number of unread bytes. Every index
 * change happens under a lock on the inner stream. Each write pulses that lock, which wakes
 * ReadByte, because ReadByte waits while nothing is unread. Read does not wait and returns only
 * what is available. When maxLength is positive, writes drop the oldest unread bytes so that at
 * most maxLength stay unread.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace quadaRa.Core.Utils
{
    /// <summary>
    /// Advanced memory stream.
    /// </summary>
    public class AdvancedMemoryStream : Stream
    {
        /// <summary>
        /// Backing storage, and also the monitor for lock, Wait and Pulse. Bytes before _readIndex
        /// are consumed and bytes from _readIndex up to _writeIndex are unread.
        /// </summary>
        private volatile MemoryStream _stream;
        private volatile int _readIndex;
        private volatile int _writeIndex;
        private volatile bool _isDisposed;

        /// <summary>
        /// Zero or negative means unbounded; otherwise it is the cap on unread bytes.
        /// </summary>
        private readonly int _maxLength;

        public AdvancedMemoryStream(int maxLength = 0)
        {
            _maxLength = maxLength;
            _stream = new MemoryStream();
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        /// <summary>
        /// Counts unread bytes, not the size of the inner storage.
        /// </summary>
        public override long Length => _writeIndex - _readIndex;

        public override long Position
        {
            // An offset into the inner buffer, which goes back to zero after a reset or
            // compaction, so it is not a running total of bytes read.
            get => _readIndex;
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Flush()
        {
            lock (_stream)
            {
                _stream.Flush();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                // Clamps the read so it never passes the write index into stale bytes. With 10
                // unread and count 64, it reads 10; with none unread, it returns 0 at once.
                count = (int) Math.Min(count, Length);
                _stream.Position = _readIndex;
                var actualCount = _stream.Read(buffer, offset, count);
                _readIndex += actualCount;
                return actualCount;
            }
        }

        public override int ReadByte()
        {
            lock (_stream)
            {
                // Waits in one-second slices and rechecks, so the loop ends once a byte is unread
                // or the stream has been disposed, even without a pulse.
                while (_writeIndex <= _readIndex && !_isDisposed)
                    Monitor.Wait(_stream, 1000);

                _stream.Position = _readIndex;
                var result = _stream.ReadByte();
                // A result of -1 from the inner stream means no byte was read, so the read index
                // stays put.
                _readIndex += (result < 0 ? 0 : 1);
                return result;
            }
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return Task.Run(() => Read(buffer, offset, count), cancellationToken);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                // Once the reader has consumed everything, both indices rewind so that storage is
                // reused from the start instead of growing.
                if (_readIndex == _writeIndex && _writeIndex > 0)
                {
                    _readIndex = _writeIndex = 0;
                }

                _stream.Position = _writeIndex;
                _stream.Write(buffer, offset, count);
                _writeIndex += count;

                // Drops the oldest unread bytes. For example, with maxLength 100, read 0 and write
                // 150, the read index becomes 50 and the last 100 bytes stay.
                if (_maxLength > 0 && (_writeIndex - _readIndex) > _maxLength)
                {
                    _readIndex = _writeIndex - _maxLength;
                }

                // Once the bytes in front of the read index reach maxLength, the unread bytes move
                // to the start, so the inner MemoryStream stays near twice maxLength even when
                // the reader never drains it.
                if (_maxLength > 0 && _readIndex >= _maxLength)
                {
                    MoveUnreadToStart();
                }

                // Wakes one thread blocked in ReadByte.
                Monitor.Pulse(_stream);
            }
        }

        public override void WriteByte(byte value)
        {
            lock (_stream)
            {
                if (_readIndex == _writeIndex && _writeIndex > 0)
                {
                    _readIndex = _writeIndex = 0;
                }

                _stream.Position = _writeIndex;
                _stream.WriteByte(value);
                _writeIndex += 1;

                if (_maxLength > 0 && (_writeIndex - _readIndex) > _maxLength)
                {
                    _readIndex = _writeIndex - _maxLength;
                }

                // Same trimming and compaction rules as Write.
                if (_maxLength > 0 && _readIndex >= _maxLength)
                {
                    MoveUnreadToStart();
                }

                Monitor.Pulse(_stream);
            }
        }

        /// <summary>
        /// The caller must hold the lock. GetBuffer exposes the underlying array, and BlockCopy
        /// handles the overlapping ranges. For example, read 100 and write 180 moves 80 bytes to
        /// offset 0, giving read 0 and write 80.
        /// </summary>
        private void MoveUnreadToStart()
        {
            var buffer = _stream.GetBuffer();
            Buffer.BlockCopy(buffer, _readIndex, buffer, 0, _writeIndex - _readIndex);
            _writeIndex -= _readIndex;
            _readIndex = 0;
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return Task.Run(() => Write(buffer, offset, count), cancellationToken);
        }

       /// <summary>
       /// Discards all unread bytes without shrinking the inner storage or waking readers.
       /// </summary>
       public void Clear()
       {
            lock (_stream)
            {
                _readIndex = 0;
                _writeIndex = 0;
            }
       }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            lock (_stream)
            {
                // Makes a repeated Dispose a no-op.
                if (_isDisposed)
                {
                    return;
                }

                // Set before the inner stream is disposed, so a waiting ReadByte sees it on its
                // next timed check.
                _isDisposed = true;
                _stream.Dispose();
            }
        }
    }
}
