/*
 * Serves audio one byte at a time from packets pulled on demand through the supplied delegate, and
 * decodes each byte as a mu-law sample for ReadFloat. If the delegate returns null or an empty
 * array, a packet-sized buffer filled with the last byte read is used instead, so output holds its
 * previous value rather than stopping. Disposables registered through DisposeMeToo are disposed
 * with the reader, and after disposal ReadByte returns 255.
 */
using quadaRa.Core.Utils;
using System;
using System.Reactive.Disposables;

namespace quadaRa.Core.Services.Audio
{
    public class AudioReader : IDisposer, IDisposable
    {
        private byte[] _data;
        private int _readIndex;
        private readonly Func<byte[]> _getMoreData;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Last byte handed out, used to fill gap packets; 255 until the first real byte is read.
        /// </summary>
        private byte _lastFrame = 255;
        public AudioReader(Func<byte[]> getMoreData)
        {
            _getMoreData = getMoreData;
        }
        public byte ReadByte()
        {
            if (_disposables.IsDisposed)
            {
                return 255;
            }

            if (_readIndex <= 0)
            {
                if ((_data = _getMoreData()) == null || _data.Length == 0)
                {
                    _data = new byte[Constants.AudioPacketDataSize];
                    for (var i = 0; i < _data.Length; i++)
                    {
                        _data[i] = _lastFrame;
                    }
                }

                _readIndex = _data.Length;
            }

            // _readIndex counts the bytes still unread, so Length - _readIndex walks forward: with
            // 4 bytes it goes 4,3,2,1 and reads indices 0,1,2,3.
            return _lastFrame = _data[_data.Length - _readIndex--];
        }
        public float ReadFloat()
        {
            return MuLawDecoder.MuLawToLinearSampleFloat(ReadByte());
        }
        public void DisposeMeToo(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
        public bool IsDisposed => _disposables.IsDisposed;
    }
}
