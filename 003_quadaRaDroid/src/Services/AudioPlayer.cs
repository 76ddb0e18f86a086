using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using quadaRa.Core.Services.Audio;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// Plays ringtones from the "Ringtones" assets and WAV data through MediaPlayer. Each
    /// observable plays when subscribed and stops playback and vibration when disposed; Stop ends
    /// whatever plays at the moment. One sound plays at a time, so a new one stops the last.
    /// </summary>
    public class AudioPlayer : IAudioPlayerService
    {
        private const string RingtoneFolder = "Ringtones";
        /// <summary>
        /// Progress ticks of PlayFromByteArray.
        /// </summary>
        private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Off/on in ms, repeated from the start while the ringtone plays: one second each.
        /// </summary>
        private static readonly long[] RingVibrationPattern = { 0, 1000, 1000 };

        private readonly IAudioFocusService _audioFocusService;
        private readonly SerialDisposable _playing = new SerialDisposable();

        public AudioPlayer(IAudioFocusService audioFocusService)
        {
            _audioFocusService = audioFocusService;
        }

        public IObservable<Unit> PlayFile(string filename, bool doLoop, bool doVibrate, float volume)
        {
            return Observable.Create<Unit>(observer =>
            {
                var context = Application.Context;
                var player = new MediaPlayer();
                using (var descriptor = context.Assets.OpenFd(RingtoneFolder + "/" + filename))
                {
                    player.SetDataSource(descriptor.FileDescriptor, descriptor.StartOffset, descriptor.Length);
                }
                player.Looping = doLoop;
                player.SetVolume(volume, volume);
                // A looping player never completes; it plays until disposed.
                player.Completion += (sender, args) =>
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                };
                player.Prepare();

                var vibrator = doVibrate ? (Vibrator)context.GetSystemService(Context.VibratorService) : null;
                var playing = Playing(player, vibrator);
                player.Start();
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    vibrator?.Vibrate(VibrationEffect.CreateWaveform(RingVibrationPattern, 0));
                }
                else
                {
                    vibrator?.Vibrate(RingVibrationPattern, 0);
                }

                return playing;
            });
        }

        public IObservable<(TimeSpan positionInWav, TimeSpan totalLengthOfWav)> PlayFromByteArray(byte[] wav, float volume)
        {
            return Observable.Create<(TimeSpan, TimeSpan)>(observer =>
            {
                // MediaPlayer reads from a file, so the data is written to the cache first.
                var path = Path.Combine(Application.Context.CacheDir.AbsolutePath, "playback.wav");
                File.WriteAllBytes(path, wav);
                var player = new MediaPlayer();
                player.SetDataSource(path);
                player.SetVolume(volume, volume);
                player.Prepare();
                var total = TimeSpan.FromMilliseconds(player.Duration);
                var playing = Playing(player, null);

                // Ticks with the position until playback completes, then a last one at the end.
                var progress = Observable.Interval(ProgressInterval)
                    .Select(_ => (TimeSpan.FromMilliseconds(player.CurrentPosition), total))
                    .TakeUntil(Observable.FromEventPattern(handler => player.Completion += handler, handler => player.Completion -= handler))
                    .Concat(Observable.Return((total, total)))
                    .Subscribe(observer);
                player.Start();

                return new CompositeDisposable(progress, playing);
            });
        }

        public void Stop()
        {
            _playing.Disposable = null;
        }

        /// <summary>
        /// Makes the player the one that plays now and takes the audio focus for it; the returned
        /// disposable stops and releases the player and gives the focus back.
        /// </summary>
        private IDisposable Playing(MediaPlayer player, Vibrator vibrator)
        {
            var playback = Disposable.Create(() =>
            {
                vibrator?.Cancel();
                player.Stop();
                player.Release();
                _audioFocusService.ReleaseAudioFocus();
            });
            // The previous sound stops and gives its focus back before this one asks for it.
            _playing.Disposable = playback;
            _audioFocusService.RequestAudioFocus(AudioType.Ring);
            return playback;
        }
    }
}
