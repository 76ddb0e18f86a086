/*
 * Looks up the bound value's text in the parameter's map and returns the first matching entry's
 * result, as an application resource or as text converted to the target type. When nothing
 * matches, it returns the target type's default.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace quadaRa.Core.Converter
{
    /// <summary>
    /// Parameter is a map "key:result;key:result" in which "_" matches any value, for example
    /// "0:true;_:false". Keys compare case-insensitively with the value's text. A result is an
    /// application resource key (such as a colour) or text converted to the target type.
    /// </summary>
    public class MapConverter : OneWayConverter
    {
        private const string AnyKey = "_";

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes the text "null", so a map key "null" can match it.
            var text = value?.ToString() ?? "null";

            // Entries are tried in order and the first match wins, so "_" placed before other keys
            // hides them.
            foreach (var entry in (parameter?.ToString() ?? string.Empty).Split(';'))
            {
                // Only the first colon splits the entry, so a key can't contain one but a result
                // can.
                var separator = entry.IndexOf(':');
                if (separator < 0)
                {
                    continue;
                }

                var key = entry.Substring(0, separator).Trim();
                if (key == AnyKey || string.Equals(key, text, StringComparison.OrdinalIgnoreCase))
                {
                    // With "0:true;_:false", the value 0 and a bool target, the key "0" matches
                    // and "true" becomes true.
                    return ConvertResult(entry.Substring(separator + 1).Trim(), targetType);
                }
            }

            return DefaultOf(targetType);
        }

        private static object ConvertResult(string result, Type targetType)
        {
            // A resource key takes precedence, so a result text that names a resource never
            // reaches the conversions below.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(result, out var resource))
            {
                return resource;
            }

            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type == typeof(Color))
            {
                return new ColorTypeConverter().ConvertFromInvariantString(result);
            }

            if (type == typeof(object) || type == typeof(string))
            {
                return result;
            }

            // Throws when the text can't be converted to the target type.
            return System.Convert.ChangeType(result, type, CultureInfo.InvariantCulture);
        }

        private static object DefaultOf(Type targetType)
        {
            return targetType != null && targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
        }
    }
}
