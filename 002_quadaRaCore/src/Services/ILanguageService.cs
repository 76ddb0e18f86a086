/*
 * Declares reading the system language, limited to German or English, and loading the JSON text
 * for a chosen language.
 */
namespace quadaRa.Core.Services
{
    public enum SupportedLanguage
    {
        German,
        English
    }

    public interface ILanguageService
    {
        SupportedLanguage GetSystemLanguage();
        string GetLanguageJson(SupportedLanguage lang);
    }
}
