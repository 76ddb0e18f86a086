/*
 * Renders a Forms BlurView as a native BlurringView built from the element's blur radius,
 * downsample factor and overlay color. The view it blurs is a new, empty Android view.
 */
using Android.Content;
using quadaRa.Core.Views;
using quadaRa.Droid.Renderer.Blur;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BlurView), typeof(quadaRa.Droid.Renderer.BlurViewRenderer))]

namespace quadaRa.Droid.Renderer
{
    public class BlurViewRenderer : ViewRenderer<BlurView, Android.Views.View>
    {
        public BlurViewRenderer(Context ctx) : base(ctx)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<BlurView> e)
        {
            base.OnElementChanged(e);

            // The native control is built only once; later element changes keep the existing one.
            if (Control != null) { return; }

            if (e.NewElement == null) { return; }

            var blurView = e.NewElement;

            var blur = new BlurringView(Context, blurView.BlurRadius, blurView.DownsampleFactor, blurView.OverlayColor.ToAndroid());
            var blurredView = new Android.Views.View(Context);
            blur.SetBlurredView(blurredView);

            SetNativeControl(blur);
        }
    }
}
