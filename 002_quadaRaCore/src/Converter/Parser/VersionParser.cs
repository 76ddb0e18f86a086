/*
 * Pulls the first major.minor.build triple out of gateway version text, e.g. "v2.10.3-rc" gives
 * 2.10.3, after logging the raw text.
 */
using System;
using System.Text.RegularExpressions;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;

namespace quadaRa.Core.Converter.Parser
{
    public class VersionParser : IVersionParser
    {
        private const string Pattern = @"\d+\.\d+\.\d+";
        private readonly ILogger _logger;

        public VersionParser(ILogger logger)
        {
            _logger = logger;
        }

        public Version Parse(string versionText)
        {
            _logger.Info("Gateway version: " + versionText);

            if (string.IsNullOrEmpty(versionText))
                return new Version(0, 0, 0);

            var match = Regex.Match(versionText, Pattern);
            // No match, or a part too large for an int, falls back to 0.0.0, as does empty input;
            // a fourth component is dropped.
            return match.Success && Version.TryParse(match.Value, out var result) ? result : new Version(0, 0, 0);
        }
    }
}
