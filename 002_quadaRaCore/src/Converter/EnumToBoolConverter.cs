/*
 * Returns true when the value's text matches any entry of a comma-separated parameter list,
 * ignoring case and surrounding spaces, and a "!" entry anywhere in the list inverts the result.
 */
using System;
using System.Globalization;
using System.Linq;

namespace quadaRa.Core.Converter
{
    public class EnumToBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type t, object parameter, CultureInfo culture)
        {
            var strCheckValue = parameter?.ToString() ?? "";

            var allowedValues = strCheckValue.Split(',')
                .Select(x => x.Trim().ToLower()).ToList();

            var invertCondition = allowedValues.Contains("!");

            // Example: parameter "Open, Closed, !" with value Closed gives false, and with value
            // Pending gives true.
            var strValue = value?.ToString()?.ToLower();

            foreach (var allowedValue in allowedValues.Where(x => x != "!"))
            {
                if (allowedValue == strValue)
                {
                    return !invertCondition;
                }
            }

            return invertCondition;
        }
    }
}
