// The resource ids of Resources/, as the Android build generates them (aapt numbering: drawables
// 0x7f02xxxx, styles 0x7f03xxxx, each type in name order).
namespace quadaRa.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int galreRo_Android_Icon = 0x7f020000;
			public const int notification_icon = 0x7f020001;
			public const int notification_icon_badge = 0x7f020002;
			public const int popup_slider_knob = 0x7f020003;
			public const int push_icon = 0x7f020004;
			public const int push_large_icon = 0x7f020005;
		}

		public partial class Style
		{
			public const int MELTENEXTheme = 0x7f030000;
			public const int Theme_Splash = 0x7f030001;
		}
	}
}
