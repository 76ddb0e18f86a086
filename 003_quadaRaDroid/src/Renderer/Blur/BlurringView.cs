using Android.Content;
using Android.Graphics;
using Android.Renderscripts;
using View = Android.Views.View;

namespace quadaRa.Droid.Renderer.Blur
{
    /// <summary>
    /// Draws a blurred copy of another view, tinted with the overlay color. The other view is drawn
    /// into a bitmap made smaller by the downsample factor, blurred there with RenderScript and
    /// drawn back at full size, which keeps the blur cheap.
    /// </summary>
    public class BlurringView : View
    {
        private readonly int _downsampleFactor;
        private readonly Color _overlayColor;
        private readonly RenderScript _renderScript;
        private readonly ScriptIntrinsicBlur _blurScript;

        private View _blurredView;
        private Bitmap _bitmapToBlur;
        private Bitmap _blurredBitmap;
        private Canvas _blurringCanvas;
        private Allocation _blurInput;
        private Allocation _blurOutput;

        public BlurringView(Context context, int blurRadius, int downsampleFactor, Color overlayColor) : base(context)
        {
            _downsampleFactor = downsampleFactor;
            _overlayColor = overlayColor;
            _renderScript = RenderScript.Create(context);
            _blurScript = ScriptIntrinsicBlur.Create(_renderScript, Element.U8_4(_renderScript));
            // RenderScript blurs with a radius above 0 and up to 25.
            _blurScript.SetRadius(blurRadius);
        }

        public void SetBlurredView(View blurredView)
        {
            _blurredView = blurredView;
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // A view that has no size yet leaves only the overlay to draw.
            if (_blurredView != null && PrepareBitmaps())
            {
                _bitmapToBlur.EraseColor(Color.Transparent);
                _blurredView.Draw(_blurringCanvas);

                _blurInput.CopyFrom(_bitmapToBlur);
                _blurScript.SetInput(_blurInput);
                _blurScript.ForEach(_blurOutput);
                _blurOutput.CopyTo(_blurredBitmap);

                canvas.Save();
                canvas.Scale(_downsampleFactor, _downsampleFactor);
                canvas.DrawBitmap(_blurredBitmap, 0, 0, null);
                canvas.Restore();
            }

            canvas.DrawColor(_overlayColor);
        }

        /// <summary>
        /// Sizes the bitmaps to the blurred view, downsampled; false while that view has no size.
        /// </summary>
        private bool PrepareBitmaps()
        {
            var width = _blurredView.Width / _downsampleFactor;
            var height = _blurredView.Height / _downsampleFactor;
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            if (_bitmapToBlur == null || _bitmapToBlur.Width != width || _bitmapToBlur.Height != height)
            {
                _bitmapToBlur = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                _blurredBitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                _blurringCanvas = new Canvas(_bitmapToBlur);
                _blurringCanvas.Scale(1f / _downsampleFactor, 1f / _downsampleFactor);
                _blurInput = Allocation.CreateFromBitmap(_renderScript, _bitmapToBlur, Allocation.MipmapControl.MipmapNone, AllocationUsage.Script);
                _blurOutput = Allocation.CreateTyped(_renderScript, _blurInput.Type);
            }

            return true;
        }
    }
}
