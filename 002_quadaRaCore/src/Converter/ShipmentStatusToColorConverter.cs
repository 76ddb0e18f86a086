/*
 * Maps a ShipmentStatus to a badge color, taking the Delivered and Removed colors from the running
 * application's resource dictionary and using black for other statuses.
 */
using System;
using System.Globalization;
using quadaRa.Core.Models.Postbox;
using Xamarin.Forms;

namespace quadaRa.Core.Converter
{
    public class ShipmentStatusToColorConverter : OneWayConverter
    {
        public static readonly Color DefaultColor = Color.Black;

        public override object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Null gives the default color, but any value that is not a status throws
            // ArgumentException.
            return value switch
            {
                null => DefaultColor,
                ShipmentStatus shipmentStatus => GetStatusBadgeBackgroundColor(shipmentStatus),
                _ => throw new ArgumentException("value must be of type ShipmentStatus", nameof(value))
            };
        }

        private static Color GetStatusBadgeBackgroundColor(ShipmentStatus status)
        {
            // The resource lookups run on each conversion and need Application.Current with those
            // keys defined as Color values, or the indexer or cast throws.
            return status switch
            {
                ShipmentStatus.Delivered => (Color)Application.Current.Resources["SliderBlueColor"],
                ShipmentStatus.Removed => (Color)Application.Current.Resources["TextGreyColor"],
                _ => DefaultColor
            };
        }
    }
}
