using System;
using System.Globalization;

namespace quadaRa.Core.Converter
{
    /// <summary>
    /// Shows text in capitals, for example group headers; null stays null.
    /// </summary>
    public class AllCapsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper(culture ?? CultureInfo.CurrentCulture);
        }
    }
}
