/*
 * Names of services and buttons in the kiosk's current language: the language context publishes
 * itself here when it is built, and a name with a translation id is looked up in it (the stored
 * name is the default when there is no translation or no language context yet).
 */
using Interfaces.Languages;

namespace Galdelin.Kiosk.Common.UI;

public static class NameLocalizer
{
    public static ILanguageContext? LanguageContext { get; set; }

    public static string Localize(string name, int? languageId)
        => languageId.HasValue && LanguageContext != null
            ? LanguageContext.TranslateWithDefault(languageId.Value, name)
            : name;
}
