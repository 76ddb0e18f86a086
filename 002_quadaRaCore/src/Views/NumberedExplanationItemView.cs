/*
 * Pairs a large bold number with word-wrapped text in a two-column grid. Each bindable property
 * writes straight into its label in its change callback, so the labels show only values that have
 * been set.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// One step of an explanation: its number on the left, the text beside it.
    /// </summary>
    public class NumberedExplanationItemView : ContentView
    {
        /// <summary>
        /// The callback fires only on a change, so a Number left at or set to its default 0 leaves
        /// the number label blank, while 3 shows as "3".
        /// </summary>
        public static readonly BindableProperty NumberProperty =
            BindableProperty.Create(nameof(Number), typeof(int), typeof(NumberedExplanationItemView), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((NumberedExplanationItemView)bindable)._number.Text = newValue.ToString());

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(NumberedExplanationItemView),
                propertyChanged: (bindable, oldValue, newValue) => ((NumberedExplanationItemView)bindable)._text.Text = (string)newValue);

        private readonly Label _number;
        private readonly Label _text;

        public NumberedExplanationItemView()
        {
            // A requested width of 30 with VerticalOptions Start keeps the number at the top when
            // the text wraps to several lines.
            _number = new Label { FontSize = 28, WidthRequest = 30, VerticalOptions = LayoutOptions.Start };
            _number.SetDynamicResource(StyleProperty, "ExtraBoldLabel");
            _number.SetDynamicResource(Label.TextColorProperty, "SliderBlueColor");
            _text = new Label { FontSize = 17, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap };

            // The first column is Auto so it takes the number's width, and the second takes the
            // rest; padding is 15 on each side with 10 between the columns.
            var grid = new Grid
            {
                Padding = new Thickness(15, 0),
                ColumnSpacing = 10,
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() }
            };
            grid.Children.Add(_number, 0, 0);
            grid.Children.Add(_text, 1, 0);
            Content = grid;
        }

        public int Number
        {
            get => (int)GetValue(NumberProperty);
            set => SetValue(NumberProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
