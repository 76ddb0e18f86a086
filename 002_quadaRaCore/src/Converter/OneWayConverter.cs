/*
 * Base class for converters used by both Xamarin.Forms and MvvmCross bindings that only convert
 * from source to target; subclasses implement Convert, and ConvertBack throws
 * NotImplementedException naming the concrete type.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Xamarin.Forms;
using IValueConverter = Xamarin.Forms.IValueConverter;

namespace quadaRa.Core.Converter
{
    public abstract class OneWayConverter : IValueConverter, IMvxValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack not supported for " + GetType().FullName);
        }
    }
}
