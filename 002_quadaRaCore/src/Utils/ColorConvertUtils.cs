/*
 * Scales a Xamarin.Forms color's 0–1 channels to 0–255 integers, truncating, for System.Drawing.
 */
using System.Drawing;

namespace quadaRa.Core.Utils
{
    public static class ColorConvertUtils
    {
        public static Color ConvertToSystemDrawingColor(this Xamarin.Forms.Color color)
        {
            return Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }
    }
}
