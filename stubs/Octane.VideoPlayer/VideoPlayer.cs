// Stand-in for the Octane video player view. The real one is drawn by a platform renderer; this one
// draws nothing and plays no picture. It loads the Source it is given, reads the length of an MP4
// from its movie header, and reports the player's states and elapsed time as the video would play.
using System;
using System.Threading.Tasks;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using XF = global::Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoPlayer : XF.View
    {
        public static readonly XF.BindableProperty SourceProperty =
            XF.BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer),
                propertyChanged: (b, o, n) => ((VideoPlayer)b).Load((VideoSource)n));

        /// <summary>
        /// Stored only: nothing in this stub reads it, whereas the real player's renderer shows or
        /// hides the platform playback controls by it.
        /// </summary>
        public static readonly XF.BindableProperty DisplayControlsProperty =
            XF.BindableProperty.Create(nameof(DisplayControls), typeof(bool), typeof(VideoPlayer), true);

        /// <summary>
        /// Also stored only; the real player's renderer scales the picture by this mode.
        /// </summary>
        public static readonly XF.BindableProperty FillModeProperty =
            XF.BindableProperty.Create(nameof(FillMode), typeof(FillMode), typeof(VideoPlayer), FillMode.ResizeAspect);

        public static readonly XF.BindableProperty TimeElapsedIntervalProperty =
            XF.BindableProperty.Create(nameof(TimeElapsedInterval), typeof(int), typeof(VideoPlayer), 0);

        private TimeSpan _duration;
        private TimeSpan _position;
        private TimeSpan _reported;
        private DateTime _playingSince;
        private int _run;

        public event EventHandler<VideoPlayerEventArgs> TimeElapsed;
        public event EventHandler<VideoPlayerStateChangedEventArgs> PlayerStateChanged;
        public event EventHandler<VideoPlayerErrorEventArgs> Failed;

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool DisplayControls
        {
            get => (bool)GetValue(DisplayControlsProperty);
            set => SetValue(DisplayControlsProperty, value);
        }

        public FillMode FillMode
        {
            get => (FillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }

        /// <summary>
        /// Seconds between TimeElapsed events while playing; 0 sends none.
        /// </summary>
        public int TimeElapsedInterval
        {
            get => (int)GetValue(TimeElapsedIntervalProperty);
            set => SetValue(TimeElapsedIntervalProperty, value);
        }

        public PlayerState State { get; private set; } = PlayerState.Idle;

        public void Play()
        {
            if (State != PlayerState.Prepared && State != PlayerState.Paused && State != PlayerState.Completed)
                return;

            if (State == PlayerState.Completed)
                _position = TimeSpan.Zero;
            _reported = _position;
            _playingSince = DateTime.UtcNow;
            SetState(PlayerState.Playing);
            var run = ++_run;
            XF.Device.StartTimer(TimeSpan.FromMilliseconds(100), () => Tick(run));
        }

        public void Pause()
        {
            if (State != PlayerState.Playing)
                return;

            _position = CurrentTime;
            _run++;
            SetState(PlayerState.Paused);
        }

        private TimeSpan CurrentTime
        {
            get
            {
                // Time here advances by the wall clock, not by decoding, so buffering never holds
                // it back as it can in the real player.
                var time = _position + (DateTime.UtcNow - _playingSince);
                return _duration > TimeSpan.Zero && time > _duration ? _duration : time;
            }
        }

        /// <summary>
        /// Runs on the main thread while playing; false stops the timer.
        /// </summary>
        private bool Tick(int run)
        {
            if (run != _run || State != PlayerState.Playing)
                return false;

            var time = CurrentTime;
            var interval = TimeSpan.FromSeconds(TimeElapsedInterval);
            if (interval > TimeSpan.Zero && (time - _reported >= interval || time == _duration))
            {
                _reported = time;
                TimeElapsed?.Invoke(this, new VideoPlayerEventArgs(time));
            }

            if (_duration > TimeSpan.Zero && time >= _duration)
            {
                _position = _duration;
                _run++;
                SetState(PlayerState.Completed);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only an MP4 whose movie header gives a length reaches Prepared; any other container ends
        /// in Failed here, unlike the real player, which hands the source to the platform player.
        /// </summary>
        private async void Load(VideoSource source)
        {
            var run = ++_run;
            _position = TimeSpan.Zero;
            _duration = TimeSpan.Zero;
            if (source == null)
            {
                SetState(PlayerState.Idle);
                return;
            }

            SetState(PlayerState.Initialized);
            TimeSpan? duration;
            try
            {
                duration = Mp4.ReadDuration(await Task.Run(source.ReadAsync));
            }
            catch (Exception)
            {
                duration = null;
            }

            XF.Device.BeginInvokeOnMainThread(() =>
            {
                if (run != _run)
                    return;

                if (duration == null)
                {
                    SetState(PlayerState.Failed);
                    Failed?.Invoke(this, new VideoPlayerErrorEventArgs());
                    return;
                }

                _duration = duration.Value;
                SetState(PlayerState.Prepared);
            });
        }

        private void SetState(PlayerState state)
        {
            if (State == state)
                return;

            State = state;
            PlayerStateChanged?.Invoke(this, new VideoPlayerStateChangedEventArgs(state));
        }
    }
}
