using System;
using System.Globalization;
using System.Linq;
using MvvmCross;
using MvvmCross.Localization;

namespace quadaRa.Core.Converter
{
    /// <summary>
    ///     This class converts text keys into user visible labels matching the App's current language setting.
    ///     The key must not contain comma characters.
    /// </summary>
    public class LanguageConverter : OneWayConverter
    {
        private IMvxTextProvider _textProvider;

        /// <summary>
        /// Resolved once on first access and reused.
        /// </summary>
        public IMvxTextProvider TextProvider
        {
            get
            {
                return _textProvider ?? (_textProvider = Mvx.IoCProvider.Resolve<IMvxTextProvider>());
            }
        }

        /// <summary>
        /// The bound value is ignored; the text comes only from the parameter.
        /// </summary>
        public override object Convert(object a, Type __, object ConverterParameter, CultureInfo ___)
        {
            var key = ConverterParameter?.ToString();
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException($"Translation Key cannot be null/empty ('{key}')", nameof(ConverterParameter));
            }

            // we search for comma in order to also support to format with multiple parameters
            if (key.Contains(","))
            {
                var keys = key.Split(',');

                // "Key,a,b" looks up "Key" and formats it with "a" and "b" as string arguments.
                return TextProvider.GetText(null, null, keys[0], keys.Skip(1).ToArray());
            }

            return TextProvider.GetText(null, null, key);
        }
    }
}
