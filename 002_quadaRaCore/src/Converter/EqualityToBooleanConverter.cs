/*
 * Tests a value against one or more keyword or literal conditions taken from the parameter and
 * returns true only when all of them hold. The value's text and the parameter are lowercased
 * invariantly, the parameter is split on '+', and each part goes through Check; any exception is
 * logged through the resolved ILogger and yields false.
 */
using System;
using System.Globalization;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Core.Converter
{
    /// <summary>
    /// Converter that convert values to boolean
    /// Parameter options
    /// "null" - checks value == null
    /// "empty" - checks string.IsNullOrEmpty
    /// "whitespace" - checks string.IsNullOrWhiteSpace
    /// "!null" - checks value != null
    /// "!empty" - checks !string.IsNullOrEmpty
    /// "!whitespace" - checks !string.IsNullOrWhiteSpace
    /// if another parameter is passed it checks if it is equals with the passed parameterObj
    /// params "+" to split several params e.g. "null+empty"
    /// </summary>
    public class EqualityToBooleanConverter : OneWayConverter
    {
        public const string Null = "null";
        public const string Empty = "empty";
        public const string Whitespace = "whitespace";
        public const string NotNull = "!null";
        public const string NotEmpty = "!empty";
        public const string NotWhitespace = "!whitespace";

        #region Methods

        public override object Convert(object value, Type targetType, object parameterObj,
            CultureInfo culture = null)
        {
            try
            {
                // With no parameter the converter acts as a plain not-null test.
                if (parameterObj == null)
                {
                    return value != null;
                }

                var parameters = parameterObj.ToString().ToLowerInvariant();
                // Keywords are matched before literal comparison, so a string value "null" does
                // not satisfy the null keyword.
                string v = value?.ToString()?.ToLowerInvariant();

                var wellFormed = true;

                var allParameter = parameters.Split('+');
                foreach (var param in allParameter)
                {
                    // The &= keeps evaluating every part after one fails; an empty part, as in
                    // "null+", passes only when the value text is empty.
                    wellFormed &= Check(v, param);
                }

                return wellFormed;
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILogger>().LogException(e);
                return false;
            }
        }

        private bool Check(string v, string param)
        {
            switch (param)
            {
                case Null:
                    return v == null;
                case NotNull:
                    return v != null;
                case Empty:
                    return string.IsNullOrEmpty(v);
                case NotEmpty:
                    return !string.IsNullOrEmpty(v);
                case Whitespace:
                    // Unlike string.IsNullOrWhiteSpace alone, a null value fails both whitespace
                    // keywords.
                    return v != null && string.IsNullOrWhiteSpace(v);
                case NotWhitespace:
                    return v != null && !string.IsNullOrWhiteSpace(v);
                default:
                    // Example: "=open" and bare "open" match value Open, while "!=open" matches
                    // any value whose text is not "open", including null.
                    return v == param ||
                           (param.StartsWith("=", StringComparison.OrdinalIgnoreCase) && param.Length > 1 &&
                            v == param.Substring(1)) ||
                           (param.StartsWith("!=", StringComparison.OrdinalIgnoreCase) && param.Length > 2 &&
                            v != param.Substring(2));
            }
        }

        #endregion
    }
}
