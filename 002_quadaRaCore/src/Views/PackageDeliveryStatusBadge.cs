/*
 * A rounded, shadowless frame whose background is the bound StatusColor and whose white bold label
 * shows StatusString. Both properties act only through change callbacks, so nothing is shown or
 * coloured until a value differing from the default is set.
 */
using Xamarin.Forms;

namespace quadaRa.Core.Views
{
    /// <summary>
    /// Small coloured badge with the status of a shipment.
    /// </summary>
    public class PackageDeliveryStatusBadge : Frame
    {
        public static readonly BindableProperty StatusStringProperty =
            BindableProperty.Create(nameof(StatusString), typeof(string), typeof(PackageDeliveryStatusBadge),
                propertyChanged: (bindable, oldValue, newValue) => ((PackageDeliveryStatusBadge)bindable)._label.Text = (string)newValue);

        /// <summary>
        /// With Color.Default as the default, the frame keeps its own background until another
        /// colour is bound.
        /// </summary>
        public static readonly BindableProperty StatusColorProperty =
            BindableProperty.Create(nameof(StatusColor), typeof(Color), typeof(PackageDeliveryStatusBadge), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((PackageDeliveryStatusBadge)bindable).BackgroundColor = (Color)newValue);

        private readonly Label _label;

        public PackageDeliveryStatusBadge()
        {
            // White text is fixed here; StatusColor changes only the background.
            _label = new Label { FontSize = 13, TextColor = Color.White };
            _label.SetDynamicResource(StyleProperty, "BoldLabel");
            HasShadow = false;
            CornerRadius = 4;
            Padding = new Thickness(8, 2);
            Content = _label;
        }

        public string StatusString
        {
            get => (string)GetValue(StatusStringProperty);
            set => SetValue(StatusStringProperty, value);
        }

        public Color StatusColor
        {
            get => (Color)GetValue(StatusColorProperty);
            set => SetValue(StatusColorProperty, value);
        }
    }
}
