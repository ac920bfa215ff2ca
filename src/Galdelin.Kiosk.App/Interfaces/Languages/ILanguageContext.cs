/*
 * Translation service run by the host that looks up text by an int or string key, either for the
 * current culture or for a named one, with or without a fallback. Switching language changes
 * Culture, returns whether it worked, and is announced both through LanguageChanged and through
 * property-change notifications. Dictionaries are registered per culture, and loaded text can be
 * cleared from cache or reloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Microsoft.Extensions.Hosting;

namespace Interfaces.Languages
{
    public interface ILanguageContext : INotifyPropertyChanged, IHostedService
    {
        event EventHandler LanguageChanged;

        string Translate(int uid);

        string Translate(int uid, string cultureName);

        string TranslateWithDefault(int uid, string defaultValue);

        string Translate(string uid);

        string Translate(string uid, string defaultValue);

        string Translate(int uid, string propertyName, string defaultValue);

        bool ChangeLanguage(string name);

        bool ChangeAndSaveLanguage(string name);

        void ChangeLanguageToDefault();

        CultureInfo Culture { get; set; }

        CultureInfo DefaultCulture { get; }

        void TriggerLanguageUpdate();

        void Reload();

        void ClearCache();

        void RegisterDictionary(CultureInfo culture);

        void UnregisterDictionary(CultureInfo culture);

        string BindablePath { get; }

        bool HasUid(int uid);

        string TranslateWithDefault(int uid, string propertyName, string defaultValue);

        CultureInfo[] RegisteredCultures { get; }
        IEnumerable<string> DisabledLanguages { get; }

        /// <summary>
        /// Three keyed levels: an int, then a string, then an int that finally gives the text.
        /// </summary>
        Dictionary<int, Dictionary<string, Dictionary<int, string>>> CurrentDictionary { get; }
    }
}
