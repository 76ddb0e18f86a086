/*
 * Declares sound playback from a file, with loop, vibrate and volume options, or from WAV bytes,
 * with an observable of the position and total length; Stop ends playback.
 */
using System;
using System.Reactive;

namespace quadaRa.Core.Services.Audio
{
    public interface IAudioPlayerService
    {
        IObservable<Unit> PlayFile(string filename, bool doLoop, bool doVibrate, float volume);
        IObservable<(TimeSpan positionInWav, TimeSpan totalLengthOfWav)> PlayFromByteArray(byte[] wav, float volume);
        void Stop();
    }
}
