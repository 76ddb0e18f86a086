/*
 * Entry subclass that adds bindable border color, border width, border radius and left and right
 * padding, with defaults of transparent, 0, 4, 8 and 8. Nothing in this class reads these values,
 * so any drawing has to come from code that consumes the properties.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public class ExtendedEntry : Xamarin.Forms.Entry
    {
        public static BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColorProperty), typeof(Color), typeof(ExtendedEntry), defaultValue: Color.Transparent);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// Each default is boxed as the exact registered type (float 0, float 4.0f, int 8), so it
        /// matches the type the getter unboxes.
        /// </summary>
        public static BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(float), typeof(ExtendedEntry), (float)0);
       
        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public static BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(float), typeof(ExtendedEntry), 4.0f);

        public float BorderRadius
        {
            get => (float)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public static BindableProperty LeftPaddingProperty = BindableProperty.Create("LeftPadding", typeof(int), typeof(ExtendedEntry), 8);

        public int LeftPadding
        {
            get => (int)GetValue(LeftPaddingProperty);
            set => SetValue(LeftPaddingProperty, value);
        }

        public static BindableProperty RightPaddingProperty = BindableProperty.Create("RightPadding", typeof(int), typeof(ExtendedEntry), 8);

        public int RightPadding
        {
            get => (int)GetValue(RightPaddingProperty);
            set => SetValue(RightPaddingProperty, value);
        }

        /// <summary>
        /// The constructor adds nothing beyond Entry's own setup.
        /// </summary>
        public ExtendedEntry() : base()
        {
        }
    }
}
