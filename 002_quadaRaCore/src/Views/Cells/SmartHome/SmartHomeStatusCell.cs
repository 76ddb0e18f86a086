/*
 * Shows the bindable Status string in a grey 17-point label that is handed to the base cell as its
 * control.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views.Cells.SmartHome
{
    /// <summary>
    /// Read-only component that shows its status text.
    /// </summary>
    public class SmartHomeStatusCell : SmartHomeBaseCell
    {
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create(nameof(Status), typeof(string), typeof(SmartHomeStatusCell));

        /// <summary>
        /// The label is built here and passed through the private constructor, so the same instance
        /// reaches the base class and also gets its colour and binding.
        /// </summary>
        public SmartHomeStatusCell() : this(new Label { FontSize = 17 })
        {
        }

        private SmartHomeStatusCell(Label control) : base(control)
        {
            control.SetDynamicResource(Label.TextColorProperty, "TextGreyColor");
            control.SetBinding(Label.TextProperty, new Binding(nameof(Status), source: this));
        }

        public string Status
        {
            get => (string)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }
    }
}
