/*
 * Two buttons in equal grid columns form the switch, and CurrentSelection decides which one is
 * drawn as selected. A tap sets CurrentSelection first, which reaches any binding source through
 * its TwoWay mode and, when the value changes, restyles both sides through ShowSelection; then
 * that side's command runs. The texts reach the buttons only through change callbacks.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Two-sided switch of which one side is selected. Tapping a side selects it and runs that
    /// side's command; setting CurrentSelection from code only changes the look.
    /// </summary>
    public class SwitchButton : ContentView
    {
        public static readonly BindableProperty LeftTextProperty =
            BindableProperty.Create(nameof(LeftText), typeof(string), typeof(SwitchButton),
                propertyChanged: (bindable, oldValue, newValue) => ((SwitchButton)bindable)._left.Text = (string)newValue);

        public static readonly BindableProperty RightTextProperty =
            BindableProperty.Create(nameof(RightText), typeof(string), typeof(SwitchButton),
                propertyChanged: (bindable, oldValue, newValue) => ((SwitchButton)bindable)._right.Text = (string)newValue);

        public static readonly BindableProperty SelectLeftCommandProperty =
            BindableProperty.Create(nameof(SelectLeftCommand), typeof(ICommand), typeof(SwitchButton));

        public static readonly BindableProperty SelectRightCommandProperty =
            BindableProperty.Create(nameof(SelectRightCommand), typeof(ICommand), typeof(SwitchButton));

        /// <summary>
        /// Defaults to Left; because the callback does not fire for the default, the constructor
        /// calls ShowSelection itself.
        /// </summary>
        public static readonly BindableProperty CurrentSelectionProperty =
            BindableProperty.Create(nameof(CurrentSelection), typeof(SwitchButtonSelection), typeof(SwitchButton), SwitchButtonSelection.Left,
                BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((SwitchButton)bindable).ShowSelection());

        private readonly Button _left;
        private readonly Button _right;

        public SwitchButton()
        {
            // Each side captures its own enum value, which its click handler assigns to
            // CurrentSelection.
            _left = CreateSide(SwitchButtonSelection.Left);
            _right = CreateSide(SwitchButtonSelection.Right);

            // Two star columns split the width equally, and zero spacing leaves the sides
            // touching.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }
            };
            grid.Children.Add(_left, 0, 0);
            grid.Children.Add(_right, 1, 0);
            Content = grid;
            ShowSelection();
        }

        public string LeftText { get => (string)GetValue(LeftTextProperty); set => SetValue(LeftTextProperty, value); }

        public string RightText { get => (string)GetValue(RightTextProperty); set => SetValue(RightTextProperty, value); }

        public ICommand SelectLeftCommand { get => (ICommand)GetValue(SelectLeftCommandProperty); set => SetValue(SelectLeftCommandProperty, value); }

        public ICommand SelectRightCommand { get => (ICommand)GetValue(SelectRightCommandProperty); set => SetValue(SelectRightCommandProperty, value); }

        public SwitchButtonSelection CurrentSelection
        {
            get => (SwitchButtonSelection)GetValue(CurrentSelectionProperty);
            set => SetValue(CurrentSelectionProperty, value);
        }

        private Button CreateSide(SwitchButtonSelection side)
        {
            var button = new Button { Padding = 0, FontSize = 14, CornerRadius = 15, BorderWidth = 1 };
            button.SetDynamicResource(Button.BorderColorProperty, "SliderBlueColor");
            button.Clicked += (sender, e) =>
            {
                // Tapping the side that is already selected leaves the value unchanged, so no
                // restyle happens, but its command still runs.
                CurrentSelection = side;
                var command = side == SwitchButtonSelection.Left ? SelectLeftCommand : SelectRightCommand;
                // The command is checked and run with a null parameter; a missing command or one
                // that cannot execute is skipped.
                if (command?.CanExecute(null) == true)
                {
                    command.Execute(null);
                }
            };
            return button;
        }

        /// <summary>
        /// The selected side is filled with the accent colour, the other shows the accent as text.
        /// </summary>
        private void ShowSelection()
        {
            // Each call restyles both sides, so switching from Left to Right turns the left button
            // white with accent text and fills the right one.
            var selected = CurrentSelection == SwitchButtonSelection.Left ? _left : _right;
            var other = selected == _left ? _right : _left;

            // The fill comes from the dynamic resource, so it follows resource changes, while the
            // unselected fill is a fixed white.
            selected.SetDynamicResource(VisualElement.BackgroundColorProperty, "SliderBlueColor");
            selected.TextColor = Color.White;
            other.BackgroundColor = Color.White;
            other.SetDynamicResource(Button.TextColorProperty, "SliderBlueColor");
        }
    }
}
