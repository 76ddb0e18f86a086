/*
 * Inverts a bool in both binding directions, also accepting a ReactiveProperty<bool> and negating
 * its Value.
 */
using System;
using System.Globalization;
using quadaRa.Core.Common;

namespace quadaRa.Core.Converter
{
    public class BooleanNegationConverter : TwoWayConverter
    {
        #region Converter Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other non-bool value throws InvalidCastException at the cast, and null throws
            // NullReferenceException on unboxing.
            return value is ReactiveProperty<bool> reactiveValue ? !reactiveValue.Value : !(bool)value;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negates the value again so the source receives the original state.
            return value is ReactiveProperty<bool> reactiveValue ? !reactiveValue.Value : !(bool)value;
        }

        #endregion
    }
}
