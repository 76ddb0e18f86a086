/*
 * Maps a bool to one of two Xamarin.Forms GridLength values given in the parameter as
 * "trueLength;falseLength", and maps a GridLength back to true only when it equals the first of
 * them. Both directions split the parameter through ConvertParameterString and parse each half
 * with the shared GridLengthTypeConverter, so a non-string or wrongly split parameter throws
 * before any conversion happens.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace quadaRa.Core.Converter
{
    public class BoolToGridLengthConverter : TwoWayConverter
    {
        /// <summary>
        /// Created once in the constructor and reused for every parse in both directions.
        /// </summary>
        private readonly GridLengthTypeConverter _gridLengthConverter;

        public BoolToGridLengthConverter()
        {
            _gridLengthConverter = new GridLengthTypeConverter();
        }

        #region Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterStrings = ConvertParameterString(parameter);

            // With parameter "2*;0", true gives a star length of 2 and false an absolute length of
            // 0.
            return (bool) value ? ConvertToGridLength(parameterStrings[0]) : ConvertToGridLength(parameterStrings[1]);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterStrings = ConvertParameterString(parameter);

            var checkLengthValue = ConvertToGridLength(parameterStrings[0]);

            // Any length other than the first half, including one equal to the second half,
            // converts back to false.
            return ((GridLength) value).Equals(checkLengthValue);
        }

        #endregion

        #region Helper Methods

        private GridLength ConvertToGridLength(string parameter)
        {
            return (GridLength) _gridLengthConverter.ConvertFromInvariantString(parameter);
        }

        private string[] ConvertParameterString(object parameter)
        {
            var stringValue = parameter as string;

            if (!(parameter is string))
            {
                throw new Exception("BoolToGridLengthConverter parameter has to be a String");
            }

            var values = stringValue.Split(';');

            // A string such as "1*;2*;3*" splits into three parts and is rejected here.
            if (values.Length != 2)
            {
                throw new Exception("BoolToGridLengthConverter not found two parameters in String seperated by \";\"");
            }

            return values;
        }

        #endregion
    }
}
