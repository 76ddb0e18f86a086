/*
 * View with no drawing logic of its own. It exposes an overlay colour (default transparent), a
 * downsample factor and a blur radius (both default -1) as bindable properties, each wrapped by a
 * CLR property over GetValue/SetValue so they can be bound or set from XAML.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public class BlurView : View
    {
        public static BindableProperty OverlayColorProperty = BindableProperty.Create("OverlayColorProperty", typeof(Color), typeof(ExtendedEntry), Color.Transparent);
        /// <summary>
        /// Defaults to -1, a value a consumer can tell apart from any explicit positive setting.
        /// </summary>
        public static BindableProperty DownsampleFactorProperty = BindableProperty.Create("DownsampleFactor", typeof(int), typeof(ExtendedEntry), -1);
        public static BindableProperty BlurRadiusProperty = BindableProperty.Create("BlurRadiusProperty", typeof(int), typeof(ExtendedEntry), -1);

        public Color OverlayColor
        {
            get => (Color)GetValue(OverlayColorProperty);
            set { SetValue(OverlayColorProperty, value); }
        }

        public int DownsampleFactor
        {
            get => (int)GetValue(DownsampleFactorProperty);
            set { SetValue(DownsampleFactorProperty, value); }
        }

        public int BlurRadius
        {
            get => (int)GetValue(BlurRadiusProperty);
            set { SetValue(BlurRadiusProperty, value); }
        }
    }
}
