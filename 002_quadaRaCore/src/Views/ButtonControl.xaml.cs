/*
 * A square, touchable content view whose bindable properties carry the text, PNG image, colours,
 * font size and pressed state, with the layout itself coming from the compiled XAML. The
 * constructor requests a 46 by 46 size. Whenever Height or Width changes, ImageSize is recomputed
 * from the smaller side, and it is never allowed below that same 46.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace quadaRa.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonControl : TouchableContentView
    {
        /// <summary>
        /// Serves three roles: the size the constructor requests, the default value of
        /// ImageSizeProperty, and the lower bound for ImageSize after layout.
        /// </summary>
        public const double FixedImageSize = 46;
        public const string FallBackImage = "ic_error.png";

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonControl));

        /// <summary>
        /// Starts at FixedImageSize, so it holds 46 until the first Height or Width change.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create("ImageSize", typeof(double), typeof(ButtonControl), FixedImageSize);

        public static readonly BindableProperty PngImageProperty = BindableProperty.Create("PngImage", typeof(string), typeof(ButtonControl));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(ButtonControl), Color.Default);

        public static readonly BindableProperty FocusColorProperty = BindableProperty.Create("FocusColor", typeof(Color), typeof(ButtonControl), Color.Default);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(ButtonControl), Fonts.FontMedium);

        public static readonly BindableProperty IsPressedProperty = BindableProperty.Create("IsPressed", typeof(bool), typeof(ButtonControl), false);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            // Within this class only OnPropertyChanged assigns it, through this private setter.
            private set => SetValue(ImageSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color FocusColor
        {
            get
            {
                var value = GetValue(FocusColorProperty);

                return (Color)value;
            }
            set => SetValue(FocusColorProperty, value);
        }

        public string PngImage
        {
            get => (string)GetValue(PngImageProperty);
            set => SetValue(PngImageProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }

        public ButtonControl()
        {
            InitializeComponent();

            // Both requests use the same constant so the control starts square.
            HeightRequest = FixedImageSize;
            WidthRequest = FixedImageSize;
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Compares names because the override receives only the changed property's name, not
            // its value.
            if (HeightProperty.PropertyName.Equals(propertyName) || WidthProperty.PropertyName.Equals(propertyName))
            {
                // Uses the smaller side, floored at 46: 60 by 80 gives 60, while 30 by 80 gives
                // 46.
                ImageSize = Math.Max(Math.Min(Height, Width), FixedImageSize);
            }
            // ImageSize changes before the Height or Width notification goes out, so listeners to
            // that notification already see the new size.
            base.OnPropertyChanged(propertyName);
        }
    }
}
