/*
 * Maps a ShipmentStatus to a localized badge label through the MvvmCross text provider, which is
 * resolved from the IoC container on first use and cached. Delivered and Removed get their own
 * keys; null and every other status fall back to the "Unknown" text.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Localization;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Converter
{
    public class ShipmentStatusToStringConverter : OneWayConverter
    {
        private IMvxTextProvider _textProvider;

        private IMvxTextProvider TextProvider
        {
            get
            {
                // Resolve throws if no IMvxTextProvider is registered; the first resolved instance
                // is reused for later conversions.
                return _textProvider ?? (_textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>());
            }
        }

        public override object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only a value that is neither null nor a status throws ArgumentException.
            return value switch
            {
                null => UnknownStatus(),
                ShipmentStatus shipmentStatus => GetStatusBadgeString(shipmentStatus),
                _ => throw new ArgumentException("value must be of type ShipmentStatus", nameof(value))
            };
        }

        private string GetStatusBadgeString(ShipmentStatus? status)
        {
            return status switch
            {
                ShipmentStatus.Delivered => Translate("PackageListItemStatusDelivered"),
                ShipmentStatus.Removed => Translate("PackageListItemStatusRemoved"),
                _ => UnknownStatus()
            };
        }

        private string Translate(string key, params object[] args)
        {
            return TextProvider.Translate(key, args);
        }

        private string UnknownStatus()
        {
            return Translate("Unknown");
        }
    }
}
