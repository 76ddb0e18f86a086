/*
 * Maps a shipping provider, given as a ShippingProvider, Deliverer, name or
 * ShippingProviderWithStatus, to the file name of its icon image in a color or grey variant.
 * Unknown names, null and any other input type fall back to the generic icon.
 */
using System;
using System.Globalization;
using quadaRa.Core.Models.Postbox;

namespace quadaRa.Core.Converter
{
    public class ShippingProviderToIconConverter : OneWayConverter
    {
        public const string DefaultIconSource = "shipping_provider_other.png";

        public override object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return value switch
            {
                null => DefaultIconSource,
                ShippingProvider provider => GetShippingProviderIconSource(provider.Name),
                Deliverer deliverer => GetShippingProviderIconSource(deliverer.ShippingProviderName),
                string name => GetShippingProviderIconSource(name),
                ShippingProviderWithStatus providerWithStatus => GetShippingProviderIconSource(
                    providerWithStatus.ShippingProvider.Name, !(bool)providerWithStatus.IsSelected),
                _ => DefaultIconSource
            };
        }

        private static string GetShippingProviderIconSource(string shippingProviderName, bool greyScale = false)
        {
            var colorInfo = greyScale ? "grey" : "color";

            // Names match exactly and case-sensitively: "DPD" unselected gives
            // shipping_provider_dpd_grey.png, while "dpd" gives the default icon.
            return shippingProviderName switch
            {
                "DHL" => $"shipping_provider_dhl_{colorInfo}.png",
                "Hermes" => $"shipping_provider_hermes_{colorInfo}.png",
                "DPD" => $"shipping_provider_dpd_{colorInfo}.png",
                "UPS" => $"shipping_provider_ups_{colorInfo}.png",
                "GLS" => $"shipping_provider_gls_{colorInfo}.png",
                "Amazon" => $"shipping_provider_amazon_{colorInfo}.png",
                _ => DefaultIconSource
            };
        }
    }
}
