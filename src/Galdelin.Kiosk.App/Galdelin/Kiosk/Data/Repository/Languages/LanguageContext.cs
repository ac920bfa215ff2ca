/*
 * Keeps the kiosk's current display language and its loaded texts in static state that every
 * instance shares, and serves translations from it. As a hosted service, StartAsync registers a
 * LanguageDictionary for each built-in culture that is not disabled, then switches to the default
 * language. Registration must come first, because the default choice and the dictionary lookup
 * only consider registered cultures. Setting Culture loads the matching dictionary on demand and
 * raises PropertyChanged and LanguageChanged so bound views refresh. The Translate overloads pass
 * the current payment service id, so per-service texts win over general ones.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Common.UI;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Utilities.Common.DI;
using Galdelin.Kiosk.Utilities.ExtensionHelpers;
using global::Interfaces.DB;
using global::Interfaces.Languages;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SettingsConfig.Sections;
using SettingsConfig;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Data.Repository.Languages
{
	public class LanguageContext : ILanguageContext, System.ComponentModel.INotifyPropertyChanged, IHostedService
	{
		private readonly ILogger<LanguageContext> _logger;

		private readonly SettingsManager _settingsManager;

		private readonly IDBLanguageManager _dBLanguageManager;

		private readonly IMediator _mediator;

		private readonly IKioskPropertyProvider _kioskPropertyProvider;

		private IClienveldeNixsContext _clienveldeNixsContext;

		/// <summary>
		/// Static, so the current culture and dictionary are shared by every instance of this
		/// class.
		/// </summary>
		private static CultureInfo cultureInfo;

		private static LanguageDictionary dictionary;

		/// <summary>
		/// Culture-to-dictionary registry filled by StartAsync; static and internal so
		/// GetDictionary can read it without an instance.
		/// </summary>
		internal static readonly Dictionary<CultureInfo, LanguageDictionary> RegisteredDictionaries = [];

		/// <summary>
		/// Resolution order is the AutoSwitchLang kiosk property, then the saved
		/// UISettings.Language, each used only if that culture is registered; otherwise "uk-UA",
		/// even when that culture is not registered. For example, with AutoSwitchLang "de-DE" and a
		/// registered saved "en-US", the result is "en-US".
		/// </summary>
		private string DefaultLang
		{
			get
			{
				string culture = _kioskPropertyProvider.GetString(KioskPropertyKeys.AutoSwitchLang, "");
				if (RegisteredCultures.Any((CultureInfo c) => c.Name == culture))
				{
					return culture;
				}
				if (RegisteredCultures.Any((CultureInfo c) => c.Name == UISettings.Language))
				{
					return UISettings.Language;
				}
				return "uk-UA";
			}
		}

		private LanguageDictionary Dictionary
		{
			get
			{
				return dictionary;
			}
			set
			{
				// Reference comparison, so events fire only when a different dictionary object is
				// assigned.
				if (value != dictionary)
				{
					dictionary = value;
					TriggerLanguageUpdate();
				}
			}
		}

		protected UISettings UISettings => _settingsManager?.Settings.UISettings;

		/// <summary>
		/// Built-in languages in registration order; a new array is built on every read.
		/// </summary>
		public string[] LanguageDictionary => new string[3] { "uk-UA", "ru-RU", "en-US" };

		public string BindablePath { get; } = "Culture";

		private string _defaultPropertyName { get; } = "Text";

		public CultureInfo[] RegisteredCultures => RegisteredDictionaries.Keys.ToArray();

		/// <summary>
		/// Parses the DisabledLanguagesList property, split on commas or semicolons and trimmed.
		/// Empty items and the default language are dropped, so the default can never be disabled.
		/// An empty value or a parse error yields an empty list.
		/// </summary>
		public IEnumerable<string> DisabledLanguages => _kioskPropertyProvider.Get<IEnumerable<string>>(KioskPropertyKeys.DisabledLanguagesList, Array.Empty<string>(), (string value) =>
		{
			try
			{
				if (!string.IsNullOrEmpty(value))
				{
					return value.Split(new char[2] { ',', ';' }).Select((string l) => l.Trim()).Where((string x) => x != DefaultLang && !string.IsNullOrEmpty(x));
				}
			}
			catch (Exception ex)
			{
				_logger.LogError("Не вірний формат списку вимкнених мов");
				_logger.LogError(ex, ex.Message);
			}
			return new List<string>();
		}, "DisabledLanguagesList");

		public CultureInfo DefaultCulture => CultureInfo.GetCultureInfo("uk-UA");

		public CultureInfo Culture
		{
			get
			{
				return cultureInfo;
			}
			set
			{
				_logger.LogWarning("Встановлення мови {0}", value);
				// A null value throws, and choosing the current culture again while a dictionary
				// is set does nothing and raises no events.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (value.Equals(cultureInfo) && Dictionary != null)
				{
					_logger.LogWarning("Мова {0} встановлена.", value);
					return;
				}
				try
				{
					_logger.LogWarning("Завантаження словника для мови {0}", value);
					// The field is set before loading because LoadCurrentDictionary reads Culture
					// to pick the dictionary; on any failure the default language is selected
					// instead.
					cultureInfo = value;
					LoadCurrentDictionary();
				}
				catch (Exception ex)
				{
					_logger.LogError(ex.Message);
					_logger.LogWarning("Встановлення мови за замовчуванням... {0}", UISettings.Language);
					ChangeLanguageToDefault();
				}
			}
		}

		public Dictionary<int, Dictionary<string, Dictionary<int, string>>> CurrentDictionary => Dictionary.Data;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public event System.EventHandler LanguageChanged;

		public LanguageContext(ILogger<LanguageContext> logger, IDBLanguageManager dBLanguageManager, IMediator mediator, IClienveldeNixsContext clienveldeNixsContext, IKioskPropertyProvider kioskPropertyProvider, SettingsManager settingsManager)
		{
			// Publishes this instance through the static NameLocalizer.LanguageContext as soon as
			// it is constructed.
			NameLocalizer.LanguageContext = this;
			_logger = logger;
			_dBLanguageManager = dBLanguageManager;
			_mediator = mediator;
			_kioskPropertyProvider = kioskPropertyProvider;
			_settingsManager = settingsManager;
			_clienveldeNixsContext = clienveldeNixsContext;
		}

		public string Translate(int uid)
		{
			return Translate(Dictionary, uid);
		}

		/// <summary>
		/// Looks up the named culture without switching to it. An unregistered culture falls back
		/// to the first registered dictionary.
		/// </summary>
		public string Translate(int uid, string cultureName)
		{
			CultureInfo cultureInfo = CultureInfo.GetCultureInfo(cultureName);
			LanguageDictionary dictionary = GetDictionary(cultureInfo);
			return Translate(dictionary, uid);
		}

		/// <summary>
		/// A non-numeric uid yields null, unlike the two-argument overload, which returns its
		/// default.
		/// </summary>
		public string Translate(string uid)
		{
			if (!int.TryParse(uid, out var result))
			{
				return null;
			}
			return Translate(result);
		}

		public string Translate(int uid, string propertyName, string defaultValue)
		{
			return Translate(Dictionary, uid, propertyName, defaultValue);
		}

		/// <summary>
		/// Returns true when the culture is already current. It returns false only when an
		/// exception escapes, such as for an invalid culture name, because the Culture setter
		/// handles its own load failures.
		/// </summary>
		public bool ChangeLanguage(string name)
		{
			try
			{
				if (Culture != null && Culture.Name == name)
				{
					return true;
				}
				Culture = CultureInfo.GetCultureInfo(name);
				return true;
			}
			catch (Exception e)
			{
				_logger.LogError(e, e.Message);
				return false;
			}
		}

		/// <summary>
		/// Settings are written only when the saved language differs from the default, so not every
		/// call causes a save.
		/// </summary>
		public void ChangeLanguageToDefault()
		{
			ChangeLanguage(DefaultLang);
			if (UISettings.Language != DefaultLang)
			{
				UISettings.Language = DefaultLang;
				_settingsManager.Save();
			}
		}

		public void TriggerLanguageUpdate()
		{
			OnPropertyChanged(BindablePath);
			OnPropertyChanged("CurrentDictionary");
			OnLanguageChanged();
		}

		public void Reload()
		{
			Dictionary.Reload();
		}

		/// <summary>
		/// Empties every registered dictionary and marks it unloaded. Until a culture change
		/// reloads one, lookups on the current dictionary return their default text.
		/// </summary>
		public void ClearCache()
		{
			foreach (LanguageDictionary value in RegisteredDictionaries.Values)
			{
				value?.Clear();
			}
		}

		/// <summary>
		/// Creates an unloaded dictionary; a duplicate culture only logs a warning and keeps the
		/// existing entry.
		/// </summary>
		public void RegisterDictionary(CultureInfo culture)
		{
			if (!RegisteredDictionaries.ContainsKey(culture))
			{
				LanguageDictionary value = new LanguageDictionary(culture.Name, _dBLanguageManager);
				RegisteredDictionaries.Add(culture, value);
			}
			else
			{
				_logger.LogWarning("Словник {0} вже зареєстровано!", culture);
			}
		}

		public void UnregisterDictionary(CultureInfo culture)
		{
			RegisteredDictionaries.Remove(culture);
		}

		public bool HasUid(int uid)
		{
			LanguageDictionary dictionary = Dictionary;
			return dictionary?.Data != null && dictionary.Data.ContainsKey(uid);
		}

		public string TranslateWithDefault(int uid, string defaultValue)
		{
			return Translate(Dictionary, uid, _defaultPropertyName, defaultValue);
		}

		public string TranslateWithDefault(int uid, string propertyName, string defaultValue)
		{
			// An empty or null propertyName falls back to "Text".
			return Translate(Dictionary, uid, propertyName.ForceDefaultIfIsNullOrEmpty(_defaultPropertyName), defaultValue);
		}

		public string Translate(string uid, string defaultValue)
		{
			if (!int.TryParse(uid, out var result))
			{
				return defaultValue;
			}
			return Translate(Dictionary, result, _defaultPropertyName, defaultValue);
		}

		public bool ChangeAndSaveLanguage(string name)
		{
			bool applied = ChangeLanguage(name);
			if (applied)
			{
				// Saves Culture.Name rather than name, so if loading failed and the default was
				// chosen, the default is what gets stored.
				UISettings.Language = Culture.Name;
				_settingsManager.Save();
			}
			return applied;
		}

		public void LoadLanguage()
		{
			ChangeLanguageToDefault();
		}

		/// <summary>
		/// Returns the registered dictionary for the culture, else the first one the registry
		/// enumerates, or null when none is registered. Culture can therefore name a language whose
		/// texts come from another dictionary.
		/// </summary>
		internal static LanguageDictionary GetDictionary(CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
			{
				throw new ArgumentNullException("cultureInfo");
			}
			if (RegisteredDictionaries.ContainsKey(cultureInfo))
			{
				LanguageDictionary value = RegisteredDictionaries[cultureInfo];
				return value;
			}
			if (RegisteredDictionaries.Any())
			{
				return RegisteredDictionaries.First().Value;
			}
			return null;
		}

		/// <summary>
		/// Loads texts only on first use, then assigns Dictionary, which raises the change events.
		/// A null dictionary is still assigned, and translations then return their defaults.
		/// </summary>
		private void LoadCurrentDictionary()
		{
			CultureInfo culture = Culture;
			LanguageDictionary dictionary = GetDictionary(culture);
			if (dictionary == null)
			{
				_logger.LogInformation("Словник мови {0} порожній", culture);
			}
			else
			{
				// The thread's UI culture is switched only when a dictionary exists.
				Thread.CurrentThread.CurrentUICulture = culture;
				if (!dictionary.IsLoaded)
				{
					int arg = dictionary.Load();
					_logger.LogDebug("Завантажено {0} текстів для мови {1}", arg, culture);
				}
			}
			Dictionary = dictionary;
		}

		private string Translate(LanguageDictionary dict, int uid, string propertyName = "Text", string defaultValue = null)
		{
			if (dict != null)
			{
				// LanguageDictionary.Translate replaces a null default with a UID placeholder, so
				// the decoder always receives a string here.
				return dict.Translate(uid, propertyName, _clienveldeNixsContext.CurrentServiceId, defaultValue).ReplaceCharacterCodeToSymbols();
			}
			return defaultValue;
		}

		private void OnPropertyChanged(string name)
		{
			this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}

		private void OnLanguageChanged()
		{
			this.LanguageChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Disabled languages are skipped before registration, and LoadLanguage runs afterwards
		/// because DefaultLang only accepts registered cultures.
		/// </summary>
		public Task StartAsync(CancellationToken cancellationToken)
		{
			// The registry and the current dictionary are static: a start registers its own
			// dictionaries, which read through this instance's store.
			RegisteredDictionaries.Clear();
			dictionary = null;
			cultureInfo = null;
			string[] allLanguages = LanguageDictionary;
			var disabledLanguages = DisabledLanguages;
			foreach (var lang in allLanguages)
			{
				if (disabledLanguages.Contains(lang))
				{
					continue;
				}

				RegisterDictionary(CultureInfo.GetCultureInfo(lang));
			}
			LoadLanguage();
			return Task.CompletedTask;
		}

		public Task StopAsync(CancellationToken cancellationToken)
		{
			// Nothing to release; the registered dictionaries stay in the static registry.
			return Task.CompletedTask;
		}
	}
}
