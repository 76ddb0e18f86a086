/*
 * Rounded frame holding a centred 12-point label; ShowText copies Text into the label and hides
 * the whole badge when Text is null or empty, so "3" shows a badge and "" removes it.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Round badge on a tab icon, for example the number of unseen calls; hidden while its text is
    /// empty.
    /// </summary>
    public class TabBadgeView : Frame
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabBadgeView),
                propertyChanged: (bindable, oldValue, newValue) => ((TabBadgeView)bindable).ShowText());

        /// <summary>
        /// The default White matches the label's starting colour, and the callback runs only on a
        /// change.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabBadgeView), Color.White,
                propertyChanged: (bindable, oldValue, newValue) => ((TabBadgeView)bindable)._label.TextColor = (Color)newValue);

        private readonly Label _label;

        public TabBadgeView()
        {
            _label = new Label { FontSize = 12, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            HasShadow = false;
            // CornerRadius 10 is half the minimum width of 20.
            CornerRadius = 10;
            Padding = new Thickness(6, 1);
            MinimumWidthRequest = 20;
            Content = _label;
            // Called here because the property callback does not run for the default null, so the
            // badge starts hidden.
            ShowText();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        private void ShowText()
        {
            _label.Text = Text;
            IsVisible = !string.IsNullOrEmpty(Text);
        }
    }
}
