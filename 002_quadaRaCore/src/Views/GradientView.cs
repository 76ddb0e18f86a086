/*
 * A Xamarin.Forms view that holds the settings of a two-color gradient as bindable properties: a
 * start color, an end color and whether the gradient runs horizontally. It draws nothing itself;
 * the values are only stored and read through the bindable property system.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    public class GradientView : View 
    {

        public GradientView()
        {
            
        }

        /// <summary>
        /// Both colors default to Transparent and bind two-way by default, so a bound source also
        /// receives changes made on the view.
        /// </summary>
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color),
            typeof(RoundButton), Color.Transparent, BindingMode.TwoWay);

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color),
            typeof(RoundButton), Color.Transparent, BindingMode.TwoWay);

        /// <summary>
        /// Unset, this reads false.
        /// </summary>
        public static readonly BindableProperty HorizontalProperty =
            BindableProperty.Create(nameof(Horizontal), typeof(bool),
            typeof(RoundButton), false, BindingMode.TwoWay);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public bool Horizontal
        {
            get => (bool)GetValue(HorizontalProperty);
            set => SetValue(HorizontalProperty, value);
        }
    }
}
