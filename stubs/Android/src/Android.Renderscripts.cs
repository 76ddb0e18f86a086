// Stand-in for Android.Renderscripts of Mono.Android, the part a blur view uses: RenderScript,
// Element, Allocation (bitmap pixels) and ScriptIntrinsicBlur (a Gaussian blur of the pixels, run on
// the CPU).
using System;
using Android.Content;
using Android.Graphics;

namespace Android.Renderscripts
{
    public class RSIllegalArgumentException : Java.Lang.IllegalArgumentException
    {
        public RSIllegalArgumentException(string message) : base(message) { }
    }

    public sealed class RenderScript : Java.Lang.Object
    {
        RenderScript() { }

        /// <summary>
        /// The context is ignored and no native RenderScript context is made in this stub, unlike
        /// Android.
        /// </summary>
        public static RenderScript Create(Context context) => new RenderScript();

        public void Destroy() => Dispose();
    }

    public sealed class Element : Java.Lang.Object
    {
        Element() { }

        public static Element U8_4(RenderScript rs) => new Element();
    }

    public sealed class Type : Java.Lang.Object
    {
        internal Type(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }

    [Flags]
    public enum AllocationUsage
    {
        Script = 1,
        GraphicsTexture = 2
    }

    /// <summary>
    /// A block of ARGB pixels shared with scripts.
    /// </summary>
    public sealed class Allocation : Java.Lang.Object
    {
        Allocation(Type type)
        {
            Type = type;
            Pixels = new int[type.X * type.Y];
        }

        public enum MipmapControl
        {
            MipmapNone = 0,
            MipmapFull = 1,
            MipmapOnSyncToTexture = 2
        }

        public Type Type { get; }

        internal int[] Pixels { get; }

        /// <summary>
        /// Mipmap control and usage are ignored in this stub; on Android, MipmapFull also builds
        /// the mip levels.
        /// </summary>
        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b, MipmapControl mips, AllocationUsage usage)
        {
            var allocation = new Allocation(new Type(b.Width, b.Height));
            allocation.CopyFrom(b);
            return allocation;
        }

        public static Allocation CreateTyped(RenderScript rs, Type type) => new Allocation(type);

        public void CopyFrom(Bitmap b)
        {
            if (b.Width != Type.X || b.Height != Type.Y) throw new RSIllegalArgumentException("Cannot update allocation from bitmap, sizes mismatch");
            Array.Copy(b.Pixels, Pixels, Pixels.Length);
        }

        public void CopyTo(Bitmap b)
        {
            if (b.Width != Type.X || b.Height != Type.Y) throw new RSIllegalArgumentException("Cannot update allocation from bitmap, sizes mismatch");
            Array.Copy(Pixels, b.Pixels, Pixels.Length);
        }

        public void Destroy() => Dispose();
    }

    /// <summary>
    /// Blurs its input into the output allocation with a Gaussian of the given radius (0 &lt; r ≤ 25).
    /// </summary>
    public sealed class ScriptIntrinsicBlur : Java.Lang.Object
    {
        float _radius = 5;
        Allocation _input;

        ScriptIntrinsicBlur() { }

        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();

        public void SetRadius(float radius)
        {
            if (radius <= 0 || radius > 25) throw new RSIllegalArgumentException("Radius out of range (0 < r <= 25).");
            _radius = radius;
        }

        public void SetInput(Allocation ain) => _input = ain;

        /// <summary>
        /// This stub blurs on the CPU, and the output is complete when ForEach returns. On Android
        /// the kernel is queued on the RenderScript context, and its result is only sure to be seen
        /// after a copy out such as CopyTo.
        /// </summary>
        public void ForEach(Allocation aout)
        {
            var input = _input ?? throw new RSIllegalArgumentException("no input");
            int width = input.Type.X, height = input.Type.Y;
            var kernel = Kernel(_radius);
            var pass = new int[input.Pixels.Length];
            Blur(input.Pixels, pass, width, height, kernel, 1, width);
            Blur(pass, aout.Pixels, height, width, kernel, width, 1);
        }

        static float[] Kernel(float radius)
        {
            var r = (int)Math.Ceiling(radius);
            var sigma = 0.4f * radius + 0.6f;
            var kernel = new float[2 * r + 1];
            float sum = 0;
            for (var i = -r; i <= r; i++) sum += kernel[i + r] = MathF.Exp(-i * i / (2 * sigma * sigma));
            for (var i = 0; i < kernel.Length; i++) kernel[i] /= sum;
            return kernel;
        }

        /// <summary>
        /// One direction of the blur: along lines of `length` pixels `step` apart, lines `lineStep` apart.
        /// </summary>
        static void Blur(int[] src, int[] dst, int length, int lines, float[] kernel, int step, int lineStep)
        {
            var r = kernel.Length / 2;
            for (var line = 0; line < lines; line++)
            for (var i = 0; i < length; i++)
            {
                float a = 0, red = 0, g = 0, b = 0;
                for (var k = -r; k <= r; k++)
                {
                    var p = src[line * lineStep + Math.Clamp(i + k, 0, length - 1) * step];
                    var w = kernel[k + r];
                    a += ((p >> 24) & 0xff) * w;
                    red += ((p >> 16) & 0xff) * w;
                    g += ((p >> 8) & 0xff) * w;
                    b += (p & 0xff) * w;
                }
                dst[line * lineStep + i * step] = ((int)(a + 0.5f) << 24) | ((int)(red + 0.5f) << 16) | ((int)(g + 0.5f) << 8) | (int)(b + 0.5f);
            }
        }
    }
}
