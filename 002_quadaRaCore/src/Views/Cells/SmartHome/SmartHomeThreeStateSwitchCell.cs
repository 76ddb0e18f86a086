/*
 * Shows three buttons side by side, for up, stop and down, each tied to its own command and its
 * own active flag on the cell. CreateButton builds one button and binds its command and opacity to
 * the cell's properties by name, so the bound view model drives both what a tap does and how the
 * buttons look. The three flags are separate properties, and each one affects only its own button.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views.Cells.SmartHome
{
    /// <summary>
    /// Shutter-like component with up, stop and down buttons; the active state's button is shown
    /// in full, the others dimmed.
    /// </summary>
    public class SmartHomeThreeStateSwitchCell : SmartHomeBaseCell
    {
        public static readonly BindableProperty UpIsActiveProperty =
            BindableProperty.Create(nameof(UpIsActive), typeof(bool), typeof(SmartHomeThreeStateSwitchCell));

        public static readonly BindableProperty StopIsActiveProperty =
            BindableProperty.Create(nameof(StopIsActive), typeof(bool), typeof(SmartHomeThreeStateSwitchCell));

        public static readonly BindableProperty DownIsActiveProperty =
            BindableProperty.Create(nameof(DownIsActive), typeof(bool), typeof(SmartHomeThreeStateSwitchCell));

        public static readonly BindableProperty UpCommandProperty =
            BindableProperty.Create(nameof(UpCommand), typeof(ICommand), typeof(SmartHomeThreeStateSwitchCell));

        public static readonly BindableProperty StopCommandProperty =
            BindableProperty.Create(nameof(StopCommand), typeof(ICommand), typeof(SmartHomeThreeStateSwitchCell));

        public static readonly BindableProperty DownCommandProperty =
            BindableProperty.Create(nameof(DownCommand), typeof(ICommand), typeof(SmartHomeThreeStateSwitchCell));

        /// <summary>
        /// Horizontal row with 4 units between the buttons; the private constructor fills it after
        /// the base class has received it.
        /// </summary>
        public SmartHomeThreeStateSwitchCell() : this(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 })
        {
        }

        private SmartHomeThreeStateSwitchCell(StackLayout buttons) : base(buttons)
        {
            // Children are added in this order, so the row reads up, stop, down from left to
            // right.
            buttons.Children.Add(CreateButton("\u25B2", nameof(UpCommand), nameof(UpIsActive)));
            buttons.Children.Add(CreateButton("\u25A0", nameof(StopCommand), nameof(StopIsActive)));
            buttons.Children.Add(CreateButton("\u25BC", nameof(DownCommand), nameof(DownIsActive)));
        }

        public bool UpIsActive { get => (bool)GetValue(UpIsActiveProperty); set => SetValue(UpIsActiveProperty, value); }

        public bool StopIsActive { get => (bool)GetValue(StopIsActiveProperty); set => SetValue(StopIsActiveProperty, value); }

        public bool DownIsActive { get => (bool)GetValue(DownIsActiveProperty); set => SetValue(DownIsActiveProperty, value); }

        public ICommand UpCommand { get => (ICommand)GetValue(UpCommandProperty); set => SetValue(UpCommandProperty, value); }

        public ICommand StopCommand { get => (ICommand)GetValue(StopCommandProperty); set => SetValue(StopCommandProperty, value); }

        public ICommand DownCommand { get => (ICommand)GetValue(DownCommandProperty); set => SetValue(DownCommandProperty, value); }

        /// <summary>
        /// The paths are property names of this cell, passed with nameof so a rename keeps the
        /// bindings valid.
        /// </summary>
        private Button CreateButton(string text, string commandPath, string isActivePath)
        {
            // Fixed 44-wide button with no padding and a transparent background, so only the
            // symbol in the accent colour is seen.
            var button = new Button { Text = text, WidthRequest = 44, Padding = 0, BackgroundColor = Color.Transparent };
            button.SetDynamicResource(Button.TextColorProperty, "SliderBlueColor");
            // No CommandParameter is set, so the bound command runs with a null parameter.
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: this));
            // Opacity comes from the matching active flag, run through MapConverter with the
            // parameter string given here.
            button.SetBinding(VisualElement.OpacityProperty,
                new Binding(isActivePath, source: this, converter: new Converter.MapConverter(), converterParameter: "true:1;_:0.4"));
            return button;
        }
    }
}
