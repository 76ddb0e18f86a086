/*
 * Renders a collection of LogMessage items as a FormattedString with one colored line per message,
 * skipping messages below the log level from the current settings. The settings are resolved
 * lazily from the IoC container on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Models.Settings;
using quadaRa.Core.Services.Settings;
using Xamarin.Forms;

namespace quadaRa.Core.Converter
{
    public class FormattedLogConverter : OneWayConverter
    {
        private Settings _currentSettings;

        private Settings CurrentSettings
        {
            get
            {
                // If the service cannot be resolved, null stays in the field, so resolution is
                // retried on the next access.
                if (_currentSettings == null)
                {
                    _currentSettings = Mvx.IoCProvider.TryResolve(out ISettingsService settingsService)
                        ? settingsService?.CurrentSettings
                        : null;
                }

                return _currentSettings;
            }
        }

        #region Constructors

        public FormattedLogConverter()
        {
        }

        #endregion

        #region Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ICollection<LogMessage> logMessages)
            {
                var ret = new FormattedString();

                var spans = ret.Spans;

                // Without settings the threshold falls back to default(LogLevel), the enum's zero
                // value.
                var loglevel = CurrentSettings?.CurrentGeneralSettings?.LogLevel ?? default(LogLevel);

                foreach (var message in logMessages)
                {
                    if (message.Level < loglevel)
                    {
                        continue;
                    }

                    var color = message.CaptionColor;
                    spans.Add(new Span {TextColor = color, Text = $"{message.TimeStamp}: {message.Caption})\n"});
                }

                return ret;
            }

            // Any value that is not an ICollection<LogMessage> yields null.
            return null;
        }

        #endregion
    }
}
