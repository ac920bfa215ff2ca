/*
 * Holds one culture's texts, loaded from the language database and indexed by uid, then property
 * name, then service id. Load finds the language id from the culture's English name and fills
 * Data. Translate resolves a text with per-service overrides and falls back to "Text" for certain
 * property names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galdelin.Kiosk.Utilities.Common.DI;
using global::Interfaces.DB;
using Utilities.ExtensionHelpers;

namespace Galdelin.Kiosk.Data.Repository.Languages
{
	internal class LanguageDictionary
	{
		private IDBLanguageManager languageDataProvider;

		private CultureInfo culture;

		public Dictionary<int, Dictionary<string, Dictionary<int, string>>> Data { get; set; }

		/// <summary>
		/// Uses the injected manager and resolves one from DependencyManager only if none was
		/// given.
		/// </summary>
		protected IDBLanguageManager LanguageDataProvider => languageDataProvider ?? (languageDataProvider = DependencyManager.Resolve<IDBLanguageManager>());

		public string CultureName { get; private set; }

		public CultureInfo CultureInfo => culture ?? (culture = CultureInfo.GetCultureInfo(CultureName));

		public string EnglishCultureName
		{
			get
			{
				// Cuts the English name before the space that precedes '('. For "Ukrainian
				// (Ukraine)", '(' is at index 10, so Substring(0, 9) gives "Ukrainian"; a name
				// without a parenthesized part is used whole.
				CultureInfo cultureInfo = CultureInfo;
				int parenIndex = cultureInfo.EnglishName.IndexOf('(');
				return parenIndex > 0 ? cultureInfo.EnglishName.Substring(0, parenIndex - 1) : cultureInfo.EnglishName;
			}
		}

		public LanguageDictionary(string cultureName, IDBLanguageManager dBLanguageManager)
		{
			CultureName = cultureName;
			languageDataProvider = dBLanguageManager;
		}

		public void Reload()
		{
			Load(force: true);
		}

		public void Clear()
		{
			IsLoaded = false;
			Data?.Clear();
			Data = null;
		}

		public bool IsLoaded { get; set; }

		public int Load(bool force = false)
		{
			// Loaded data is kept unless force is set. The result is the number of uids read, or
			// zero when loading is skipped, and IsLoaded becomes true only when at least one uid
			// came back.
			if (Data != null && !force)
			{
				return 0;
			}
			int languageId = LanguageDataProvider.GetLanguageId(EnglishCultureName);
			Data = LanguageDataProvider.FillLanguageDictionary(languageId);
			int uidCount = Data.SafeCount();
			IsLoaded = uidCount > 0;
			return uidCount;
		}

		public string Translate(int uid, string propertyName, int serviceId, string defaultValue)
		{
			// A null default becomes a placeholder, for example "UID = 42" for uid 42.
			defaultValue = defaultValue ?? string.Format("UID = {0}", uid);
			if (Data == null)
			{
				return defaultValue;
			}
			if (string.IsNullOrEmpty(propertyName) || !Data.ContainsKey(uid))
			{
				return defaultValue;
			}
			Dictionary<string, Dictionary<int, string>> dictionary = Data[uid];
			if (!dictionary.ContainsKey(propertyName))
			{
				// The listed control properties retry with "Text" when they have no entry of their
				// own; ButtonText does so only when the uid has a single property. "Text" is not
				// in the list, so the retry cannot loop.
				if (propertyName.Equals("Content") || propertyName.Equals("BindableText") || propertyName.Equals("FormattedText") || propertyName.Equals("CueText") || propertyName.Equals("LabelText") || propertyName == "Tag" || propertyName.Equals("FirstLabelText") || propertyName.Equals("SecondLabelText") || propertyName.Equals("DisplayText") || propertyName.Contains("Cue") || (propertyName.Equals("ButtonText") && dictionary.Count == 1))
				{
					return Translate(uid, "Text", serviceId, defaultValue);
				}
				return defaultValue;
			}
			Dictionary<int, string> textsByServiceId = dictionary[propertyName];
			string result;
			// Prefers the text for the current service, then the one stored under service id 0,
			// then the default.
			if (textsByServiceId.ContainsKey(serviceId))
			{
				result = textsByServiceId[serviceId];
			}
			else if (textsByServiceId.ContainsKey(0))
			{
				result = textsByServiceId[0];
			}
			else
			{
				result = defaultValue;
			}
			return result;
		}
	}
}
