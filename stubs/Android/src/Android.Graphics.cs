// Stand-in for Android.Graphics, Android.Graphics.Drawables and Android.Graphics.Drawables.Shapes of
// Mono.Android: colours, ARGB bitmaps (BitmapFactory reads the size of PNG, JPEG, GIF and BMP images),
// a canvas that fills and copies pixels, paints, shaders, colour filters, drawables and SurfaceTexture
// (counts the video frames rendered to it).
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static implicit operator int(Color color) => color.ToArgb();

        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color Transparent => new Color(0);

        public override string ToString() => "#" + ToArgb().ToString("x8");
    }

    /// <summary>
    /// An ARGB bitmap held as one int per pixel.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public int Width { get; }

        public int Height { get; }

        internal int[] Pixels { get; }

        /// <summary>
        /// No bounds check here: an x outside 0..Width-1 may read a pixel of a neighbouring row or
        /// throw IndexOutOfRangeException, whereas Android throws IllegalArgumentException.
        /// </summary>
        public int GetPixel(int x, int y) => Pixels[y * Width + x];

        public void EraseColor(int color) => Array.Fill(Pixels, color);

        public sealed class Config : Java.Lang.Object
        {
            Config() { }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    /// <summary>
    /// Decodes images to bitmaps of their size. The stand-in has no compiled resources, so a
    /// resource decodes to a blank 96×96 bitmap.
    /// </summary>
    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id) => Bitmap.CreateBitmap(96, 96, Bitmap.Config.Argb8888);

        /// <summary>
        /// A bitmap of the image's size, or null when the stream holds no PNG, JPEG, GIF or BMP image.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var size = ImageSize(memory.ToArray());
            // The bitmap's pixels stay 0 (transparent) in this stub; Android decodes the image's
            // pixels, and also reads formats such as WebP that give null here.
            return size == null ? null : Bitmap.CreateBitmap(size.Value.width, size.Value.height, Bitmap.Config.Argb8888);
        }

        static (int width, int height)? ImageSize(byte[] d)
        {
            int Be16(int i) => (d[i] << 8) | d[i + 1];
            int Be32(int i) => (Be16(i) << 16) | Be16(i + 2);
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return Valid(Be32(16), Be32(20));
            if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return Valid(d[6] | (d[7] << 8), d[8] | (d[9] << 8));
            if (d.Length >= 26 && d[0] == 'B' && d[1] == 'M')
                return Valid(BitConverter.ToInt32(d, 18), Math.Abs(BitConverter.ToInt32(d, 22)));
            if (d.Length >= 4 && d[0] == 0xff && d[1] == 0xd8)
            {
                // JPEG: walk the marker segments to the frame header (SOF0..SOF15 but DHT, JPG, DAC).
                var i = 2;
                while (i + 9 < d.Length && d[i] == 0xff)
                {
                    var marker = d[i + 1];
                    if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
                        return Valid(Be16(i + 7), Be16(i + 5));
                    i += 2 + Be16(i + 2);
                }
            }
            return null;
        }

        static (int, int)? Valid(int width, int height) => width > 0 && height > 0 ? (width, height) : null;
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }

        internal virtual int ColorAt(float x, float y) => 0;
    }

    public class LinearGradient : Shader
    {
        readonly float _x0, _y0, _x1, _y1;
        readonly Color _color0, _color1;
        readonly TileMode _tile;

        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
            (_x0, _y0, _x1, _y1, _color0, _color1, _tile) = (x0, y0, x1, y1, color0, color1, tile);
        }

        internal override int ColorAt(float x, float y)
        {
            float dx = _x1 - _x0, dy = _y1 - _y0, length = dx * dx + dy * dy;
            var t = length == 0 ? 0 : ((x - _x0) * dx + (y - _y0) * dy) / length;
            t = _tile switch
            {
                TileMode.Repeat => t - MathF.Floor(t),
                TileMode.Mirror => 1 - Math.Abs((t % 2 + 2) % 2 - 1),
                _ => Math.Clamp(t, 0, 1)
            };
            byte Mix(byte a, byte b) => (byte)(a + (b - a) * t);
            return new Color(Mix(_color0.R, _color1.R), Mix(_color0.G, _color1.G), Mix(_color0.B, _color1.B), Mix(_color0.A, _color1.A));
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Clear,
            Src,
            Dst,
            SrcOver,
            SrcIn,
            Multiply
        }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;

        public bool Dither { get; set; }

        public Shader Shader { get; private set; }

        public Shader SetShader(Shader shader) => Shader = shader;
    }

    /// <summary>
    /// Draws into a bitmap: fills, colours and bitmap copies, with scale and translation.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        float _scaleX = 1, _scaleY = 1, _dx, _dy;
        readonly System.Collections.Generic.Stack<(float, float, float, float)> _saved = new System.Collections.Generic.Stack<(float, float, float, float)>();

        public Canvas() { }

        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }

        internal Bitmap Bitmap { get; }

        public void Scale(float sx, float sy)
        {
            _scaleX *= sx;
            _scaleY *= sy;
        }

        public int Save()
        {
            _saved.Push((_scaleX, _scaleY, _dx, _dy));
            return _saved.Count;
        }

        public void Restore() => (_scaleX, _scaleY, _dx, _dy) = _saved.Pop();

        /// <summary>
        /// Overwrites every pixel, whereas Android's drawColor blends the colour over the bitmap in
        /// SrcOver mode, so a translucent colour gives other pixels there.
        /// </summary>
        public void DrawColor(Color color) => Bitmap?.EraseColor(color);

        public void DrawPaint(Paint paint)
        {
            if (Bitmap == null) return;
            for (var y = 0; y < Bitmap.Height; y++)
            for (var x = 0; x < Bitmap.Width; x++)
                Bitmap.Pixels[y * Bitmap.Width + x] = paint.Shader?.ColorAt((x - _dx) / _scaleX, (y - _dy) / _scaleY) ?? paint.Color;
        }

        /// <summary>
        /// The paint is ignored and source pixels replace the target ones, whereas Android blends
        /// them in SrcOver mode and applies the paint's alpha and colour filter.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            if (Bitmap == null) return;
            int x0 = (int)(left * _scaleX + _dx), y0 = (int)(top * _scaleY + _dy);
            int width = (int)(bitmap.Width * _scaleX), height = (int)(bitmap.Height * _scaleY);
            for (var y = Math.Max(0, y0); y < Math.Min(Bitmap.Height, y0 + height); y++)
            for (var x = Math.Max(0, x0); x < Math.Min(Bitmap.Width, x0 + width); x++)
                Bitmap.Pixels[y * Bitmap.Width + x] = bitmap.GetPixel(Math.Min(bitmap.Width - 1, (int)((x - x0) / _scaleX)), Math.Min(bitmap.Height - 1, (int)((y - y0) / _scaleY)));
        }
    }

    /// <summary>
    /// The target of video frames. Stand-in: counts the frames rendered to it and their size.
    /// </summary>
    public class SurfaceTexture : Java.Lang.Object
    {
        public SurfaceTexture(int texName) { }

        public event EventHandler<FrameAvailableEventArgs> FrameAvailable;

        /// <summary>Stand-in: the number of frames rendered so far.</summary>
        public int FrameCount { get; private set; }

        /// <summary>Stand-in: the size of the last frame rendered.</summary>
        public int FrameWidth { get; private set; }

        /// <summary>Stand-in: the size of the last frame rendered.</summary>
        public int FrameHeight { get; private set; }

        public bool IsReleased { get; private set; }

        public void SetDefaultBufferSize(int width, int height)
        {
            FrameWidth = width;
            FrameHeight = height;
        }

        internal void OnFrame(int width, int height)
        {
            lock (this)
            {
                FrameCount++;
                FrameWidth = width;
                FrameHeight = height;
            }
            FrameAvailable?.Invoke(this, new FrameAvailableEventArgs(this));
        }

        public void Release() => IsReleased = true;

        public class FrameAvailableEventArgs : EventArgs
        {
            public FrameAvailableEventArgs(SurfaceTexture surfaceTexture) { SurfaceTexture = surfaceTexture; }

            public SurfaceTexture SurfaceTexture { get; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public abstract void Draw(Canvas canvas);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; set; }

        public override void Draw(Canvas canvas) => canvas.DrawColor(Color);
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap.Width;

        public override int IntrinsicHeight => Bitmap.Height;

        public override void Draw(Canvas canvas) => canvas.DrawBitmap(Bitmap, 0, 0, null);
    }

    public class ShapeDrawable : Drawable
    {
        int _width = -1, _height = -1;

        public ShapeDrawable(Shapes.Shape shape) { Shape = shape; }

        public Shapes.Shape Shape { get; }

        public Paint Paint { get; } = new Paint();

        public override int IntrinsicWidth => _width;

        public override int IntrinsicHeight => _height;

        public void SetIntrinsicWidth(int width) => _width = width;

        public void SetIntrinsicHeight(int height) => _height = height;

        /// <summary>
        /// Fills the whole canvas with the paint colour, ignoring the shape and the colour filter;
        /// Android draws the shape within the drawable's bounds.
        /// </summary>
        public override void Draw(Canvas canvas) => canvas.DrawColor(Paint.Color);
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class OvalShape : Shape
    {
    }
}
