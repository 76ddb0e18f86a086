/*
 * Shows TitleLeftText in a 28-point extra-bold label padded 15 on the sides and 20 at the top.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Large page title shown on the left, below the navigation bar.
    /// </summary>
    public class TitleView : ContentView
    {
        /// <summary>
        /// The label is filled only from this callback, so the title stays blank until a value is
        /// set.
        /// </summary>
        public static readonly BindableProperty TitleLeftTextProperty =
            BindableProperty.Create(nameof(TitleLeftText), typeof(string), typeof(TitleView),
                propertyChanged: (bindable, oldValue, newValue) => ((TitleView)bindable)._title.Text = (string)newValue);

        private readonly Label _title;

        public TitleView()
        {
            // MaxLines 2 keeps a long title to at most two lines.
            _title = new Label { FontSize = 28, MaxLines = 2, VerticalTextAlignment = TextAlignment.Center };
            _title.SetDynamicResource(StyleProperty, "ExtraBoldLabel");
            Padding = new Thickness(15, 20, 15, 0);
            Content = _title;
        }

        public string TitleLeftText
        {
            get => (string)GetValue(TitleLeftTextProperty);
            set => SetValue(TitleLeftTextProperty, value);
        }
    }
}
