/*
 * Presents the bindable IsActive flag as a switch and keeps the two in step in both directions.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views.Cells.SmartHome
{
    /// <summary>
    /// On/off component; the switch writes back to IsActive.
    /// </summary>
    public class SmartHomeSwitchCell : SmartHomeBaseCell
    {
        /// <summary>
        /// TwoWay by default, so a plain binding on IsActive carries a user's toggle back to its
        /// source without naming a mode.
        /// </summary>
        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(SmartHomeSwitchCell), false, BindingMode.TwoWay);

        public SmartHomeSwitchCell() : this(new Switch())
        {
        }

        private SmartHomeSwitchCell(Switch control) : base(control)
        {
            control.SetDynamicResource(Switch.OnColorProperty, "SwitchBlueColor");
            // The switch is bound to this cell's IsActive, so flipping it updates the property
            // and, through that property's own binding, the source.
            control.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsActive), BindingMode.TwoWay, source: this));
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }
}
