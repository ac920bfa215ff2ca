/*
 * Text of the amount boxes bound to decimals: the amount shown in a format, and the typed text
 * read back (a comma or a point as the decimal separator; an empty or unreadable text gives null).
 */
using System.Globalization;
using Galdelin.Kiosk.CommonExtentions.Format;

namespace Galdelin.Kiosk.App.BlazorApp.Converters;

public static class DecimalConverters
{
    public static string ToString(decimal? value, string format) =>
        value?.ToString(format, ToStringHelper.Culture) ?? string.Empty;

    public static decimal? FromStringToNullable(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var normalized = text.Trim().Replace(" ", string.Empty).Replace(',', '.');
        return decimal.TryParse(normalized, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;
    }
}
