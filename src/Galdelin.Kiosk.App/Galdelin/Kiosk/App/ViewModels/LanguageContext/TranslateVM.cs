/*
 * Exposes language state to the UI. The current culture name is bound both ways. The active
 * translation dictionary, the disabled languages and the ShowUIDs setting are bound one way. Every
 * binding ends when the view model is destroyed. The Translate overloads wrap synchronous lookups
 * on the language context in completed tasks, so the client can call them as asynchronous methods.
 */
using Galdelin.Kiosk.App.ViewModels.Helpers;
using Interfaces.Languages;
using SettingsConfig;

namespace Galdelin.Kiosk.App.ViewModels.LanguageContext
{
    public class TranslateVM : ReactiveVM
    {
        private readonly ILanguageContext _languageContext;
        private readonly SettingsManager _settingsManager;

        public ReactiveProperty<string> Language { get; private set; }

        public ReactiveProperty<IEnumerable<string>> DisabledLanguages { get; private set; }

        public ReactiveProperty<bool> ShowUIDs { get; private set; }

        public ReactiveProperty<Dictionary<int, Dictionary<string, Dictionary<int, string?>>>?> Data { get; private set; }

        public TranslateVM(
            ILanguageContext languageContext,
            SettingsManager settingsManager)
        {
            _languageContext = languageContext;
            _settingsManager = settingsManager;

            // Culture is converted to its Name for the UI. A name written from the UI flows into
            // ChangeLanguage. DistinctUntilChanged on both the read and the write side stops the
            // same name from being applied twice in a row.
            Language = _languageContext
                .BindTwoWay(x => x.Culture, x => x.Name, v => _languageContext.ChangeLanguage(v), Destroyed);

            Data = _languageContext
                .BindOneWay(x => x.CurrentDictionary, Destroyed);

            DisabledLanguages = _languageContext
                .BindOneWay(x => x.DisabledLanguages, Destroyed);

            // Reads from the settings object held at construction time, so replacing UISettings
            // itself is not picked up, while changes to its ShowUIDs property are.
            ShowUIDs = _settingsManager.Settings.UISettings
                .BindOneWay(x => x.ShowUIDs, Destroyed);
        }

        public Task<string> Translate(int uid)
        {
            return Task.FromResult(_languageContext.Translate(uid));
        }

        public Task<string> Translate(int uid, string cultureName)
        {
            return Task.FromResult(_languageContext.Translate(uid, cultureName));
        }

        public Task<string?> TranslateWithDefault(int uid, string defaultValue)
        {
            return Task.FromResult(_languageContext.TranslateWithDefault(uid, defaultValue));
        }

        public Task<string> Translate(string uid)
        {
            return Task.FromResult(_languageContext.Translate(uid));
        }

        public Task<string?> Translate(string uid, string defaultValue)
        {
            return Task.FromResult(_languageContext.Translate(uid, defaultValue));
        }

        public Task<string?> Translate(int uid, string propertyName, string defaultValue)
        {
            return Task.FromResult(_languageContext.Translate(uid, propertyName, defaultValue));
        }

        /// <summary>
        /// Returns immediately. The Language property catches up through its binding when the
        /// context changes its culture.
        /// </summary>
        public Task ChangeLanguage(string name)
        {
            _languageContext.ChangeLanguage(name);

            return Task.CompletedTask;
        }
    }
}
