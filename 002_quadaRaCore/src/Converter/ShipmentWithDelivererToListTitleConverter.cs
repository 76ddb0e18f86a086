/*
 * Builds a localized list title from a shipment's deliverer name and box size, with null input
 * giving an empty string. The text provider is resolved lazily and cached, and a missing or empty
 * name is replaced by the "Unknown" translation before formatting.
 */
using System;
using System.Globalization;
using System.Linq;
using MvvmCross;
using MvvmCross.Localization;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Converter
{
    public class ShipmentWithDelivererToListTitleConverter : OneWayConverter
    {
        private IMvxTextProvider _textProvider;

        private IMvxTextProvider TextProvider
        {
            get { return _textProvider ?? (_textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>()); }
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                null => string.Empty,
                ShipmentWithDeliverer shipmentWithDeliverer =>
                GetTitle(shipmentWithDeliverer.Deliverer?.Name, shipmentWithDeliverer.Shipment?.BoxSize),
                _ => throw new ArgumentException("value must be of type ShipmentWithDeliverer", nameof(value))
            };
        }

        private string GetTitle(string name, BoxSize? boxSize)
        {
            // Any() is true for every non-empty string, so a whitespace-only name is kept as it
            // is.
            name = name != null && name.Any() ? name : Translate("Unknown");

            // A missing Shipment or BoxSize selects the name-only key; otherwise the box size's
            // ToString text is passed as the second format argument.
            return boxSize switch
            {
                null => Translate("PackageListItemTitleNameOnly", name),
                _ => Translate("PackageListItemTitle", name, boxSize.ToString())
            };
        }

        private string Translate(string key, params object[] args)
        {
            return TextProvider.Translate(key, args);
        }
    }
}
