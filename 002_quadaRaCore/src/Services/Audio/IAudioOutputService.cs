/*
 * Declares audio output that plays mu-law packets from a reader, and can be started, stopped and
 * queried for whether it is running.
 */
namespace quadaRa.Core.Services.Audio
{
    public interface IAudioOutputService
    {
        void PlayMulawPackets(AudioReader reader);
        void Start();
        void Stop();
        bool IsRunning { get; }
    }
}
