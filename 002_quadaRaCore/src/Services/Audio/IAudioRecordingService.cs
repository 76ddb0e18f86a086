using System;

namespace quadaRa.Core.Services.Audio
{
    /// <summary>
    /// Records from the microphone and emits the audio as mu-law packets.
    /// </summary>
    public interface IAudioRecordingService
    {
        /// <summary>
        /// Gets the currently running state of the audio service. In other words: true if recording, false otheriwse.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Starts microphone recording.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops microphone recording.
        /// </summary>
        /// <param name="withDispose">True if the recording service will be disposed. Otherwies false.</param>
        void Stop(bool withDispose = true);

        /// <summary>
        /// Each item emitted is one encoded mu-law packet.
        /// </summary>
        IObservable<byte[]> OnNewMulawPacket();
    }
}
