/*
 * Text of the number boxes bound to whole numbers: the number shown in a format, and the typed text
 * read back (an empty or unreadable text gives null, or 0 where the value is not nullable).
 */
using Galdelin.Kiosk.CommonExtentions.Format;

namespace Galdelin.Kiosk.App.BlazorApp.Converters;

public static class IntConverters
{
    public static string ToString(int? value, string format) =>
        value?.ToString(format, ToStringHelper.Culture) ?? string.Empty;

    public static int? ToNullable(string? text) =>
        int.TryParse(text, System.Globalization.NumberStyles.Integer, ToStringHelper.Culture, out var value) ? value : null;

    public static int FromString(string? text) => ToNullable(text) ?? 0;
}
