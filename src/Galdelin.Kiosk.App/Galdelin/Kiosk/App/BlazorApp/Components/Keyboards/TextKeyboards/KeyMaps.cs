/*
 * Holds three static tables that map each Key to the KeyData it shows, a Maps table indexing them
 * by culture string, and GetMaps, which picks one table by trying the requested culture, then the
 * caller's fallback, then DefaultLang. Everything is built once during static initialization. The
 * per-language fields must stay declared above Maps, because static field initializers run in
 * textual order and Maps would otherwise capture null references.
 */
using System.Collections.Generic;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Keyboards.TextKeyboards;

public static class KeyMaps
{
    /// <summary>
    /// Last-resort culture for GetMaps; Maps must keep an entry under this exact string or the
    /// final lookup throws.
    /// </summary>
    public const string DefaultLang = "uk-UA";

    /// <summary>
    /// English layout. Digit entries set only Value, so their ShiftedValue falls back to the same
    /// digit and AlternateValue stays null; two-argument entries such as Key.A give "a" and "A"
    /// with a null AlternateValue. Only this table has entries for OemBracketLeft, OemBracketRight
    /// and Underscore.
    /// </summary>
    public static readonly Dictionary<Key, KeyData> EnKeyMaps = new()
    {
        { Key.D1, new("1") },
        { Key.D2, new("2") },
        { Key.D3, new("3") },
        { Key.D4, new("4") },
        { Key.D5, new("5") },
        { Key.D6, new("6") },
        { Key.D7, new("7") },
        { Key.D8, new("8") },
        { Key.D9, new("9") },
        { Key.D0, new("0") },
        { Key.Q, new("q", "Q", "\"") },
        { Key.W, new("w", "W", "'") },
        { Key.E, new("e", "E", "[") },
        { Key.R, new("r", "R", "]") },
        { Key.T, new("t", "T", "{") },
        { Key.Y, new("y", "Y", "}") },
        { Key.U, new("u", "U", "(") },
        { Key.I, new("i", "I", ")") },
        { Key.O, new("o", "O", "\\") },
        { Key.P, new("p", "P", "/") },
        { Key.OemOpenBrackets, new("[", "[", "#") },
        { Key.OemCloseBrackets, new("]", "]", ";") },
        { Key.OemBracketLeft, new("{", "{", "#") },
        { Key.OemBracketRight, new("}", "}", ";") },
        { Key.Underscore, new("_", "_", "%") },
        { Key.A, new("a", "A") },
        { Key.S, new("s", "S", "+") },
        { Key.D, new("d", "D", "-") },
        { Key.F, new("f", "F", "_") },
        { Key.G, new("g", "G", "=") },
        { Key.H, new("h", "H", "*") },
        { Key.J, new("j", "J", "?") },
        { Key.K, new("k", "K", "!") },
        { Key.L, new("l", "L", ":") },
        { Key.OemSemicolonExt, new(";", ";", "$") },
        { Key.OemQuotes, new("'", "'", "&") },
        { Key.Caret, new("^", "^", "%") },
        { Key.Z, new("z", "Z") },
        { Key.X, new("x", "X") },
        { Key.C, new("c", "C") },
        { Key.V, new("v", "V") },
        { Key.B, new("b", "B") },
        { Key.N, new("n", "N") },
        { Key.M, new("m", "M", "?") },
        { Key.OemComma, new(",", ",") },
        { Key.OemPeriod, new(".", ".") },
        { Key.OemSemicolon, new(":", ":") },
        { Key.Slash, new("/", "/") }
    };

    /// <summary>
    /// Ukrainian layout on the same keys as the English table, keeping the same alternate symbol
    /// per key; it has no entries for OemBracketLeft, OemBracketRight or Underscore, so lookups for
    /// those keys find nothing here.
    /// </summary>
    public static readonly Dictionary<Key, KeyData> UaKeyMaps = new()
    {
        { Key.D1, new("1") },
        { Key.D2, new("2") },
        { Key.D3, new("3") },
        { Key.D4, new("4") },
        { Key.D5, new("5") },
        { Key.D6, new("6") },
        { Key.D7, new("7") },
        { Key.D8, new("8") },
        { Key.D9, new("9") },
        { Key.D0, new("0") },
        { Key.Q, new("й", "Й", "\"") },
        { Key.W, new("ц", "Ц", "'") },
        { Key.E, new("у", "У", "[") },
        { Key.R, new("к", "К", "]") },
        { Key.T, new("е", "Е", "{") },
        { Key.Y, new("н", "Н", "}") },
        { Key.U, new("г", "Г", "(") },
        { Key.I, new("ш", "Ш", ")") },
        { Key.O, new("щ", "Щ", "\\") },
        { Key.P, new("з", "З", "/") },
        { Key.OemOpenBrackets, new("х", "Х", "#") },
        { Key.OemCloseBrackets, new("ї", "Ї", ";") },
        { Key.A, new("ф", "Ф") },
        { Key.S, new("і", "І", "+") },
        { Key.D, new("в", "В", "-") },
        { Key.F, new("а", "А", "_") },
        { Key.G, new("п", "П", "=") },
        { Key.H, new("р", "Р", "*") },
        { Key.J, new("о", "О", "?") },
        { Key.K, new("л", "Л", "!") },
        { Key.L, new("д", "Д", ":") },
        { Key.OemSemicolonExt, new("ж", "Ж", "$") },
        { Key.OemQuotes, new("є", "Є", "&") },
        { Key.Caret, new("^", "^", "%") },
        { Key.Z, new("я", "Я") },
        { Key.X, new("ч", "Ч") },
        { Key.C, new("с", "С") },
        { Key.V, new("м", "М") },
        { Key.B, new("и", "И") },
        { Key.N, new("т", "Т") },
        { Key.M, new("ь", "Ь", "?") },
        { Key.OemComma, new("б", "Б") },
        { Key.OemPeriod, new("ю", "Ю") },
        { Key.OemSemicolon, new("ґ", "Ґ") },
        { Key.Slash, new("/", "/") }
    };

    /// <summary>
    /// Russian layout; it matches the Ukrainian table except at OemCloseBrackets, S, OemQuotes and
    /// OemSemicolon, where its letters or a colon differ.
    /// </summary>
    public static readonly Dictionary<Key, KeyData> RuKeyMaps = new()
    {
        { Key.D1, new("1") },
        { Key.D2, new("2") },
        { Key.D3, new("3") },
        { Key.D4, new("4") },
        { Key.D5, new("5") },
        { Key.D6, new("6") },
        { Key.D7, new("7") },
        { Key.D8, new("8") },
        { Key.D9, new("9") },
        { Key.D0, new("0") },
        { Key.Q, new("й", "Й", "\"") },
        { Key.W, new("ц", "Ц", "'") },
        { Key.E, new("у", "У", "[") },
        { Key.R, new("к", "К", "]") },
        { Key.T, new("е", "Е", "{") },
        { Key.Y, new("н", "Н", "}") },
        { Key.U, new("г", "Г", "(") },
        { Key.I, new("ш", "Ш", ")") },
        { Key.O, new("щ", "Щ", "\\") },
        { Key.P, new("з", "З", "/") },
        { Key.OemOpenBrackets, new("х", "Х", "#") },
        { Key.OemCloseBrackets, new("ъ", "Ъ", ";") },
        { Key.A, new("ф", "Ф") },
        { Key.S, new("ы", "Ы", "+") },
        { Key.D, new("в", "В", "-") },
        { Key.F, new("а", "А", "_") },
        { Key.G, new("п", "П", "=") },
        { Key.H, new("р", "Р", "*") },
        { Key.J, new("о", "О", "?") },
        { Key.K, new("л", "Л", "!") },
        { Key.L, new("д", "Д", ":") },
        { Key.OemSemicolonExt, new("ж", "Ж", "$") },
        { Key.OemQuotes, new("э", "Э", "&") },
        { Key.Caret, new("^", "^", "%") },
        { Key.Z, new("я", "Я") },
        { Key.X, new("ч", "Ч") },
        { Key.C, new("с", "С") },
        { Key.V, new("м", "М") },
        { Key.B, new("и", "И") },
        { Key.N, new("т", "Т") },
        { Key.M, new("ь", "Ь", "?") },
        { Key.OemComma, new("б", "Б") },
        { Key.OemPeriod, new("ю", "Ю") },
        { Key.OemSemicolon, new(":", ":") },
        { Key.Slash, new("/", "/") }
    };

    /// <summary>
    /// Culture string to layout table, compared ordinally and case-sensitively by the default
    /// string comparer, so "en-us" does not match "en-US". The values are the same instances as the
    /// fields above, not copies.
    /// </summary>
    public static Dictionary<string, Dictionary<Key, KeyData>> Maps = new()
    {
        { "en-US", EnKeyMaps },
        { "uk-UA", UaKeyMaps },
        { "ru-RU", RuKeyMaps },
    };

    /// <summary>
    /// Returns the shared table itself, so a caller that edits it changes the layout for every
    /// user. Example: GetMaps("de-DE") misses, then finds "uk-UA" and returns UaKeyMaps;
    /// GetMaps("de-DE", "fr-FR") misses twice and also ends at UaKeyMaps.
    /// </summary>
    public static Dictionary<Key, KeyData> GetMaps(string lang, string defaultLang = DefaultLang)
    {
        // A null lang, or a null defaultLang once it is reached, makes TryGetValue throw
        // ArgumentNullException rather than fall through.
        if (Maps.TryGetValue(lang, out var val))
            return val;
        if (Maps.TryGetValue(defaultLang, out val))
            return val;
        return Maps[DefaultLang];
    }
}
