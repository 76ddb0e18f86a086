/*
 * Picks one of two image source names from a "trueName;falseName" parameter by a bool value, and
 * converts a name back by checking whether the parameter text contains it.
 */
using System;
using System.Globalization;

namespace quadaRa.Core.Converter
{
    public class BoolToImageSourceConverter : TwoWayConverter
    {
        #region Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;

            if (parameterString == null)
            {
                return string.Empty;
            }

            var values = parameterString.Split(';');

            // Without a ';' the array has one element, so a false value throws
            // IndexOutOfRangeException.
            return (bool) value ? values[0] : values[1];
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;

            return parameterString != null && parameterString.Contains((string) value);
        }

        #endregion
    }
}
