/*
 * Paints a Forms GradientView as a two-color linear gradient behind its children. OnElementChanged
 * copies the start color, end color and direction from the element into private properties, and
 * each DispatchDraw builds the gradient only from those copies.
 */
using Android.Content;
using Android.Graphics;
using quadaRa.Core.Views;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(GradientView), typeof(quadaRa.Droid.Renderer.GradientRenderer))]

namespace quadaRa.Droid.Renderer
{
    public class GradientRenderer : ViewRenderer<GradientView, AView>
    {
        public GradientRenderer(Context ctx) : base(ctx)
        {
        }

        private bool Horizontal { get; set; }
        private Xamarin.Forms.Color StartColor { get; set; }
        private Xamarin.Forms.Color EndColor { get; set; }

        protected override void DispatchDraw(Canvas canvas)
        {
            LinearGradient gradient;

            // Horizontal spans the gradient from the left edge across the full width, otherwise
            // from the top down the full height.
            if (Horizontal)
            {
                gradient = new LinearGradient(0, 0, Width, 0, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
            }
            else
            {
                gradient = new LinearGradient(0, 0, 0, Height, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
            }

            Paint paint = new Paint
            {
                Dither = true
            };
            paint.SetShader(gradient);
            canvas.DrawPaint(paint);

            // Painting the gradient before the base pass puts the children on top of it.
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<GradientView> e)
        {
            base.OnElementChanged(e);

            // Values are copied only on a first attachment; a replaced element keeps the earlier
            // colors.
            if (e.OldElement != null || Element == null)
            { 
                return;
            }

            try
            {
                GradientView view = e.NewElement;

                StartColor = view.StartColor;
                EndColor = view.EndColor;
                Horizontal = view.Horizontal;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
