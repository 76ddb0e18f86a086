/*
 * Central font settings for views: one family name and four sizes. The sizes are read once from
 * the platform's named Label sizes when the class is first used. Each public getter returns its
 * size unchanged, except on iOS, where it is scaled to 80%.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public static class Fonts
    {
        public static string FontFamily
        {
            get
            {
                // Every branch returns the same name, so the family is the same on all platforms.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS: return "Verdana";
                    case Device.Android: return "Verdana";
                    default: return "Verdana";
                }
            }
        }

        /// <summary>
        /// These are captured once at type initialization and never refreshed, so later changes to
        /// the platform text size are not picked up here.
        /// </summary>
        private static double _fontDefault { get; set; } = Device.GetNamedSize(NamedSize.Default, typeof(Label));
        private static double _fontLarge { get; set; } = Device.GetNamedSize(NamedSize.Large, typeof(Label));
        private static double _fontMedium { get; set; } = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
        private static double _fontSmall { get; set; } = Device.GetNamedSize(NamedSize.Small, typeof(Label));

        public static double FontDefault
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    // On iOS a named size of 20 becomes 16, while Android and other platforms get
                    // the raw value.
                    case Device.iOS: return _fontDefault * 0.8;
                    case Device.Android: return _fontDefault;
                    default: return _fontDefault;
                }
            }
        }
        public static double FontLarge
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS: return _fontLarge * 0.8;
                    case Device.Android: return _fontLarge;
                    default: return _fontLarge;
                }
            }
        }

        public static double FontMedium
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS: return _fontMedium * 0.8;
                    case Device.Android: return _fontMedium;
                    default: return _fontMedium;
                }
            }
        }
        public static double FontSmall
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS: return _fontSmall * 0.8;
                    case Device.Android: return _fontSmall;
                    default: return _fontSmall;
                }
            }
        }
    }
}
