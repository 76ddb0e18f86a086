/*
 * Puts a 0 to 1 slider into the control column and links it in both directions to the SliderValue
 * property.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views.Cells.SmartHome
{
    /// <summary>
    /// Dimmer-like component with a value from 0 to 1; the slider writes back to SliderValue.
    /// </summary>
    public class SmartHomeSliderCell : SmartHomeBaseCell
    {
        /// <summary>
        /// TwoWay as the default mode means a template binding to SliderValue also carries slider
        /// moves back to the item.
        /// </summary>
        public static readonly BindableProperty SliderValueProperty =
            BindableProperty.Create(nameof(SliderValue), typeof(double), typeof(SmartHomeSliderCell), 0.0, BindingMode.TwoWay);

        /// <summary>
        /// Chaining to the private constructor lets the same Slider be placed in the grid by the
        /// base class and then configured here.
        /// </summary>
        public SmartHomeSliderCell() : this(new Slider { Minimum = 0, Maximum = 1, WidthRequest = 150 })
        {
        }

        private SmartHomeSliderCell(Slider control) : base(control)
        {
            control.SetDynamicResource(Slider.MinimumTrackColorProperty, "SliderBlueColor");
            // Values bound from outside are held to the slider's 0 to 1 range.
            control.SetBinding(Slider.ValueProperty, new Binding(nameof(SliderValue), BindingMode.TwoWay, source: this));
        }

        public double SliderValue
        {
            get => (double)GetValue(SliderValueProperty);
            set => SetValue(SliderValueProperty, value);
        }
    }
}
