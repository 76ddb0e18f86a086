/*
 * Maps a SupportedLanguage value to its two-letter code: German to "de" and English to "en".
 */
using System;

namespace quadaRa.Core.Services
{
    public static class SupportedLanguageExtensions
    {
        public static string GetLanguageCode(this SupportedLanguage lang)
        {
            switch (lang)
            {
                case SupportedLanguage.German:
                    return "de";
                case SupportedLanguage.English:
                    return "en";
                // Any other value, including an undefined cast integer, throws
                // ArgumentOutOfRangeException rather than falling back to a default code.
                default:
                    throw new ArgumentOutOfRangeException(nameof(lang), "unsupported language");
            }
        }
    }
}
