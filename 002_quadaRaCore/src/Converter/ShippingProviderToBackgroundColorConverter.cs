/*
 * Chooses a background color for a shipping provider, given as a name or as a
 * ShippingProviderWithStatus, implementing the Xamarin.Forms and MvvmCross converter interfaces
 * directly and throwing on ConvertBack.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using quadaRa.Core.Models.Postbox;
using Xamarin.Forms;

namespace quadaRa.Core.Converter
{
    public class ShippingProviderToBackgroundColorConverter : IValueConverter, IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Casting null to object types the switch as object so null and Colors can share it;
            // any other input type throws ArgumentException.
            return value switch
            {
                null => (object)null,
                string name => GetShippingProviderIconSource(name, true),
                ShippingProviderWithStatus providerWithStatus => GetShippingProviderIconSource(providerWithStatus.ShippingProvider.Name, (bool)providerWithStatus.IsSelected),
                _ => throw new ArgumentException("value must be of type ShippingProviderId", nameof(value))
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack not supported");
        }

        private static Color GetShippingProviderIconSource(string shippingProviderName, bool isSelected = true)
        {
            // Only the exact name "DHL" gets a color, its resource while selected and white
            // otherwise; every other name is white, and a plain name counts as selected.
            return shippingProviderName == "DHL"
                ? isSelected ? (Color)Application.Current.Resources["DhlYellow"] : Color.White
                : Color.White;
        }
    }
}
