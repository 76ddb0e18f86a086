/*
 * Restyles a Forms slider's native SeekBar when the effect attaches: a custom thumb drawable, no
 * background, an unsplit track, and a progress track tinted with the app resource color
 * SwitchBlueColor, while detaching changes nothing back.
 */
using Android.Graphics;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(quadaRa.Droid.Effects.CustomSliderEffect), nameof(quadaRa.Droid.Effects.CustomSliderEffect))]

namespace quadaRa.Droid.Effects
{
    public class CustomSliderEffect : PlatformEffect
    {
        public CustomSliderEffect() { }

        protected override void OnAttached()
        {
            // The current top activity from the MvvmCross container is the context used to load
            // the thumb drawable.
            var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

            var slider = (SeekBar)Control;
            var color = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SwitchBlueColor"];

            slider.SetThumb(ContextCompat.GetDrawable(activity, Resource.Drawable.popup_slider_knob));
            slider.Background = null;
            slider.SplitTrack = false;
            slider.ProgressDrawable.SetColorFilter(new PorterDuffColorFilter(color.ToAndroid(), PorterDuff.Mode.SrcIn));
        }

        protected override void OnDetached()
        {
        }
    }
}
