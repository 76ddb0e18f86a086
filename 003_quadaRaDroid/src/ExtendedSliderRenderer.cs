/*
 * Renders ExtendedSlider on Android by keeping the native SeekBar's progress, on a 0 to 1000
 * scale, in step with the element's Minimum to Maximum range. OnElementChanged sets the starting
 * progress and subscribes to the release of a touch. On release, Control_StopTrackingTouch maps
 * progress back to Value and runs the touch-up commands. When AllowAutoReset is set, it also
 * animates the bar back to zero. The current element is held in _currentSlider, which the handler
 * reads and OnViewRemoved clears.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using quadaRa.Core.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using ProgressBar = Android.Widget.ProgressBar;

[assembly: ExportRenderer(typeof(ExtendedSlider), typeof(quadaRa.Droid.ExtendedSliderRenderer))]

namespace quadaRa.Droid
{
    public class ExtendedSliderRenderer : SliderRenderer
    {
        /// <summary>
        /// Element being rendered. It is null when the new element is not an ExtendedSlider or
        /// after OnViewRemoved, and the touch handler then does nothing.
        /// </summary>
        private ExtendedSlider _currentSlider;
        public ExtendedSliderRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Unsubscribing before subscribing keeps a repeated element change from attaching
                // the handler twice.
                Control.StopTrackingTouch -= Control_StopTrackingTouch;
                _currentSlider = e.NewElement as ExtendedSlider;
                if (_currentSlider != null)
                {
                    // With Minimum 0 and Maximum 100, a Value of 50 gives progress (50 - 0) /
                    // (100 - 0) * 1000 = 500.
                    Control.Progress = (int)((_currentSlider.Value - _currentSlider.Minimum) / (_currentSlider.Maximum - _currentSlider.Minimum) * 1000.0);
                    Control.StopTrackingTouch += Control_StopTrackingTouch;

                    if (_currentSlider.AllowAutoReset)
                    {
                        // workaround to solve the disappearing thumb image
                        // which is caused by an android bug
                        // https://bugzilla.xamarin.com/show_bug.cgi?id=22156
                        ShapeDrawable thumb = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.OvalShape());
                        // A 48 by 48 white oval replaces the default thumb whenever auto reset is
                        // enabled.
                        thumb.SetIntrinsicHeight(48);
                        thumb.SetIntrinsicWidth(48);
                        thumb.Paint.Color = Android.Graphics.Color.White;

                        Control.SetThumb(thumb);

                        // Now remove the track drawing since the SeekBar will be returned to the
                        // original state and we don't need it now
                        Control.SetBackgroundColor(Color.Transparent.ToAndroid());
                        // With a transparent background and progress drawable, only the thumb
                        // stays visible on the bar.
                        Control.ProgressDrawable = new ColorDrawable(Color.Transparent.ToAndroid());
                    }
                }
            }
        }

        public override void OnViewRemoved(Android.Views.View child)
        {
            // Below API level 23 this returns at once: base is not called, the touch handler stays
            // attached and _currentSlider is kept.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                return;

            base.OnViewRemoved(child);
            if (Control != null)
            {
                Control.ClearAnimation();
                Control.StopTrackingTouch -= Control_StopTrackingTouch;
                _currentSlider = null;
            }
        }

        void Control_StopTrackingTouch(object sender, Android.Widget.SeekBar.StopTrackingTouchEventArgs e)
        {
            if (_currentSlider != null)
            {
                // This is the inverse of the mapping in OnElementChanged: progress 250 with
                // Minimum 0 and Maximum 100 gives 0 + 0.25 * 100 = 25.
                var progressValue = Control.Progress / 1000.0;
                _currentSlider.Value = _currentSlider.Minimum + progressValue * (_currentSlider.Maximum - _currentSlider.Minimum);

                // TouchUpCommand runs on every release, after Value has been updated, with
                // TouchUpCommandParameter passed to both CanExecute and Execute.
                if (_currentSlider.TouchUpCommand != null && _currentSlider.TouchUpCommand.CanExecute(_currentSlider.TouchUpCommandParameter))
                {
                    _currentSlider.TouchUpCommand.Execute(_currentSlider.TouchUpCommandParameter);
                }

                // The comparison is exact, so this command runs only when the computed Value
                // equals Maximum, which needs progress at 1000. It is called with a null
                // parameter.
                if (_currentSlider.Value == _currentSlider.Maximum)
                {
                    if (_currentSlider.TouchUpOnMaximumCommand != null && _currentSlider.TouchUpOnMaximumCommand.CanExecute(null))
                    {
                        _currentSlider.TouchUpOnMaximumCommand.Execute(null);
                    }
                }

                if (_currentSlider.AllowAutoReset)
                {
                    // Animates the native Progress property from its current value to 0 over
                    // AutoResetDuration, which ObjectAnimator reads as milliseconds.
                    var animation = Android.Animation.ObjectAnimator.OfInt(Control, "Progress", Control.Progress, 0);
                    animation.SetDuration(_currentSlider.AutoResetDuration);
                    animation.Start();
                }
            }
        }
    }
}
