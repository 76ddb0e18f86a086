/*
 * Keeps one current AudioReader and switches playback to a new one under _lock. The new reader's
 * disposal is tied to Stop, the previous reader is disposed outside the lock, and Start then runs;
 * subclasses supply the actual Start, Stop and IsRunning.
 */
using quadaRa.Core.Utils;
using quadaRa.Core.Services.Logger;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace quadaRa.Core.Services.Audio
{
    public abstract class BaseAudioOutputService : IAudioOutputService
    {
        protected readonly object _lock = new object();
        protected readonly ILogger _logger;
        protected AudioReader _audioReader = new AudioReader(() => null);

        protected BaseAudioOutputService(ILogger logger)
        {
            _logger = logger;
        }

        public void PlayMulawPackets(AudioReader audioReader)
        {
            AudioReader old;
            lock (_lock)
            {
                // Returning early keeps the current reader from being disposed, which would stop
                // the playback it is feeding.
                if (ReferenceEquals(_audioReader, audioReader)) //nothing changed
                {
                    return;
                }

                old = _audioReader;

                _audioReader = audioReader;
                // Disposing this reader later, for example when a newer one replaces it, calls
                // Stop; the newer call then restarts through Start.
                Disposable.Create(() =>
                {
                    Stop();
                }).DependsOn(_audioReader);
            }

            old.Dispose();
            Start();
        }

        public abstract bool IsRunning { get; }

        public abstract void Start();

        public abstract void Stop();
    }
}
