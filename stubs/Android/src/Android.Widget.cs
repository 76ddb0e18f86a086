// Stand-in for Android.Widget of Mono.Android: TextView, EditText, ProgressBar, SeekBar (progress,
// thumb, track and the tracking-touch events a finger drives) and ListView.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public float LetterSpacing { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        int _progress;

        public ProgressBar(Context context) : base(context) { }

        /// <summary>
        /// Lowering Max leaves Progress as it was in this stub, whereas Android's
        /// ProgressBar.setMax pulls a larger current progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        public virtual int Progress
        {
            get => _progress;
            set => SetProgress(value, false);
        }

        /// <summary>
        /// The default progress drawable is a plain black ColorDrawable in this stub, whereas
        /// Android takes it from the theme.
        /// </summary>
        public Drawable ProgressDrawable { get; set; } = new ColorDrawable(Android.Graphics.Color.Black);

        internal virtual void SetProgress(int progress, bool fromUser) => _progress = Math.Clamp(progress, 0, Max);
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context) { }

        public Drawable Thumb { get; private set; } = new ColorDrawable(Android.Graphics.Color.Black);

        public bool SplitTrack { get; set; } = true;

        public void SetThumb(Drawable thumb) => Thumb = thumb;
    }

    /// <summary>
    /// A slider. Slide stands in for a finger dragging the thumb.
    /// </summary>
    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;

        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void SetProgress(int progress, bool fromUser)
        {
            var old = Progress;
            base.SetProgress(progress, fromUser);
            if (Progress != old) ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        /// <summary>
        /// Stand-in: a finger takes the thumb, drags it to the given progress and lets go.
        /// </summary>
        public void Slide(int progress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgress(progress, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }

            public int Progress { get; }

            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }

            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }

            public SeekBar SeekBar { get; }
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
    }
}
