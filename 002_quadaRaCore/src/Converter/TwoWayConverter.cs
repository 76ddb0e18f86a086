/*
 * Base class for converters that work in both binding directions and plug into both Xamarin.Forms
 * and MvvmCross bindings, requiring subclasses to implement Convert and ConvertBack.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Xamarin.Forms;
using IValueConverter = Xamarin.Forms.IValueConverter;

namespace quadaRa.Core.Converter
{
    public abstract class TwoWayConverter : IValueConverter, IMvxValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
