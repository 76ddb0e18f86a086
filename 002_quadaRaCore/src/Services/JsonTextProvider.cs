using System.Collections.Generic;
using MvvmCross.Localization;
using Newtonsoft.Json;

namespace quadaRa.Core.Services
{
    /// <summary>
    /// The app's texts: one flat JSON object of key and text for the system language, read once
    /// through the language service. A key without a text comes back as the key itself.
    /// </summary>
    public class JsonTextProvider : IMvxTextProvider
    {
        private readonly ILanguageService _languageService;
        private Dictionary<string, string> _texts;

        public JsonTextProvider(ILanguageService languageService)
        {
            _languageService = languageService;
        }

        private Dictionary<string, string> Texts => _texts ??=
            JsonConvert.DeserializeObject<Dictionary<string, string>>(_languageService.GetLanguageJson(_languageService.GetSystemLanguage()) ?? "")
            ?? new Dictionary<string, string>();

        public string GetText(string namespaceKey, string typeKey, string name) =>
            name != null && Texts.TryGetValue(name, out var text) ? text : name;

        /// <summary>
        /// Without arguments the text is returned as it is, so a text that holds braces needs none.
        /// </summary>
        public string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs)
        {
            var text = GetText(namespaceKey, typeKey, name);
            return formatArgs == null || formatArgs.Length == 0 ? text : string.Format(text, formatArgs);
        }

        public string Translate(string key, params object[] args) => GetText(null, null, key, args);
    }
}
