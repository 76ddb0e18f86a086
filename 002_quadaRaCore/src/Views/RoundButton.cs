/*
 * Draws a circle, a background image and an icon stacked in one grid, with a label below, inside
 * the tappable base view. Every property except ToggleCommand redraws the whole look on change,
 * most of them through Create, and the constructor calls Refresh once so the defaults apply before
 * anything is set. Taps pass through the InputTransparent children to the base view's tap handler,
 * which OnTapped overrides.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Round button with an icon and an optional text below it. A tap runs ToggleCommand with the
    /// opposite of IsToggled when one is set (the bound view model then reports the new state
    /// through IsToggled), then runs Command. Without a background image a white circle is drawn;
    /// an empty name draws no background. Names may carry a "res:" prefix for an app resource.
    /// </summary>
    public class RoundButton : TouchableContentView
    {
        public static readonly BindableProperty IconProperty = Create(nameof(Icon), typeof(string), null);
        public static readonly BindableProperty ToggledIconProperty = Create(nameof(ToggledIcon), typeof(string), null);
        public static readonly BindableProperty BackgroundImageProperty = Create(nameof(BackgroundImage), typeof(string), null);
        public static readonly BindableProperty BackgroundImageToggledProperty = Create(nameof(BackgroundImageToggled), typeof(string), null);
        public static readonly BindableProperty TextProperty = Create(nameof(Text), typeof(string), null);
        /// <summary>
        /// The defaults give a 60 by 60 button with a 28 by 28 icon, so the first Refresh sets a
        /// corner radius of 30.
        /// </summary>
        public static readonly BindableProperty ButtonWidthProperty = Create(nameof(ButtonWidth), typeof(double), 60.0);
        public static readonly BindableProperty ButtonHeightProperty = Create(nameof(ButtonHeight), typeof(double), 60.0);
        public static readonly BindableProperty IconWidthProperty = Create(nameof(IconWidth), typeof(double), 28.0);
        public static readonly BindableProperty IconHeightProperty = Create(nameof(IconHeight), typeof(double), 28.0);
        public static readonly BindableProperty IconMarginProperty = Create(nameof(IconMargin), typeof(Thickness), default(Thickness));

        /// <summary>
        /// Made outside Create but with the same callback, so a toggle coming from the view model
        /// redraws the icon and background.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(RoundButton), false,
                propertyChanged: (bindable, oldValue, newValue) => ((RoundButton)bindable).Refresh());

        public static readonly BindableProperty ToggleCommandProperty =
            BindableProperty.Create(nameof(ToggleCommand), typeof(ICommand), typeof(RoundButton));

        private readonly Frame _circle;
        private readonly Image _background;
        private readonly Image _icon;
        private readonly Grid _button;
        private readonly Label _label;

        public RoundButton()
        {
            // Plain white circle, shown only when no background image name applies.
            _circle = new Frame { Padding = 0, HasShadow = false, BackgroundColor = Color.White, InputTransparent = true };
            _background = new Image { Aspect = Aspect.AspectFill, InputTransparent = true };
            _icon = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            // Grid children overlap in one cell, so the circle, then the image, then the icon are
            // drawn on top of each other.
            _button = new Grid { HorizontalOptions = LayoutOptions.Center, Children = { _circle, _background, _icon } };
            _label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                InputTransparent = true
            };
            Content = new StackLayout { Spacing = 4, Children = { _button, _label } };
            Refresh();
        }

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }

        public string ToggledIcon { get => (string)GetValue(ToggledIconProperty); set => SetValue(ToggledIconProperty, value); }

        public string BackgroundImage { get => (string)GetValue(BackgroundImageProperty); set => SetValue(BackgroundImageProperty, value); }

        public string BackgroundImageToggled { get => (string)GetValue(BackgroundImageToggledProperty); set => SetValue(BackgroundImageToggledProperty, value); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public double ButtonWidth { get => (double)GetValue(ButtonWidthProperty); set => SetValue(ButtonWidthProperty, value); }

        public double ButtonHeight { get => (double)GetValue(ButtonHeightProperty); set => SetValue(ButtonHeightProperty, value); }

        public double IconWidth { get => (double)GetValue(IconWidthProperty); set => SetValue(IconWidthProperty, value); }

        public double IconHeight { get => (double)GetValue(IconHeightProperty); set => SetValue(IconHeightProperty, value); }

        public Thickness IconMargin { get => (Thickness)GetValue(IconMarginProperty); set => SetValue(IconMarginProperty, value); }

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }

        public ICommand ToggleCommand { get => (ICommand)GetValue(ToggleCommandProperty); set => SetValue(ToggleCommandProperty, value); }

        protected override void OnTapped()
        {
            // The command gets the wanted new state, the opposite of IsToggled; IsToggled is not
            // changed here, so the look changes only when the binding sets it.
            if (ToggleCommand?.CanExecute(!IsToggled) == true)
            {
                ToggleCommand.Execute(!IsToggled);
            }

            // Command from the base view runs after ToggleCommand, and it runs even when
            // ToggleCommand is missing or cannot execute.
            base.OnTapped();
        }

        /// <summary>
        /// Registers a property owned by RoundButton whose every change triggers Refresh.
        /// </summary>
        private static BindableProperty Create(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(RoundButton), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((RoundButton)bindable).Refresh());
        }

        private void Refresh()
        {
            _button.WidthRequest = ButtonWidth;
            _button.HeightRequest = ButtonHeight;
            // Half the shorter side, so a 60 by 40 button gets radius 20 and stays fully rounded
            // on its short side.
            _circle.CornerRadius = (float)(Math.Min(ButtonWidth, ButtonHeight) / 2);

            // A null toggled image falls back to BackgroundImage, but an empty one is chosen and,
            // being empty, draws nothing.
            var background = IsToggled && BackgroundImageToggled != null ? BackgroundImageToggled : BackgroundImage;
            // The white circle appears only when the chosen name is null; an empty name hides it,
            // and ToImageSource turns that name into no image.
            _circle.IsVisible = background == null;
            _background.Source = ToImageSource(background);

            // Unlike the background, an empty ToggledIcon also falls back to Icon.
            _icon.Source = ToImageSource(IsToggled && !string.IsNullOrEmpty(ToggledIcon) ? ToggledIcon : Icon);
            _icon.WidthRequest = IconWidth;
            _icon.HeightRequest = IconHeight;
            _icon.Margin = IconMargin;

            _label.Text = Text;
            // The label takes no space when Text is null or empty.
            _label.IsVisible = !string.IsNullOrEmpty(Text);
        }

        private static ImageSource ToImageSource(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // The res: prefix is removed before loading from file, so "res:lamp.png" loads
            // "lamp.png"; other names are used as given.
            return ImageSource.FromFile(name.StartsWith("res:", StringComparison.Ordinal) ? name.Substring(4) : name);
        }
    }
}
