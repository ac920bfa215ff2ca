/*
 * Builds a service's name translations in three languages from one stored dictionary entry, all
 * sharing that entry's id.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Garvifen.BusinessObjects.Media;
using System.Collections.Generic;

namespace Galdelin.Kiosk.Data.Mapper.Profiles
{
    // Static helper instead of AutoMapper Resolver.
    // Resolvers hide a dependency graph inside a mapping profile and are harder to unit test and debug.
    internal static class NameTranslationsFactory
    {
        /// <summary>
        /// Language ids paired with the Ua, Ru and En text fields below.
        /// </summary>
        private const int UaLanguageId = 1;
        private const int RuLanguageId = 2;
        private const int EnLanguageId = 3;

        /// <summary>
        /// Null input gives null; LanguageId 42 yields (1,42), (2,42), (3,42) as LanguageId and
        /// TranslationId.
        /// </summary>
        public static List<Translation> Create(ServiceLanguageDictionaryParam language)
        {
            if (language is null)
                return null;

            int uid = (int)language.LanguageId;

            return
            [
                Create(UaLanguageId, uid, language.UaLanguage),
                Create(RuLanguageId, uid, language.RuLanguage),
                Create(EnLanguageId, uid, language.EnLanguage)
            ];
        }

        /// <summary>
        /// SubItem is always "Name"; null text becomes empty, so Value is never null.
        /// </summary>
        private static Translation Create(int languageId, int uid, string value)
        {
            return new Translation
            {
                LanguageId = languageId,
                TranslationId = uid,
                SubItem = "Name",
                Value = value ?? string.Empty
            };
        }
    }
}
