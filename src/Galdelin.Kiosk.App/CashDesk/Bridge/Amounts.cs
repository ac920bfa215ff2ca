/*
 * Converts money between decimal and wire text. Formatting always writes two decimals, and parsing
 * accepts only unsigned digits with an optional point or comma followed by one or two digits. For
 * example, 2.005 formats as 2.01 and "156,5" parses to 156.5, while "156.", ".5", "1.234" and "-3"
 * are refused.
 */
using System.Globalization;
using System.Linq;

namespace CashDesk.Bridge;

/// <summary>
/// Money amounts as they travel: plain digits with at most two decimals,
/// a point or a comma as decimal separator.
/// </summary>
public static class Amounts
{
    /// <summary>Writes an amount with exactly two decimals, rounded half away from zero.</summary>
    public static string Format(decimal amount) =>
        decimal.Round(amount, 2, MidpointRounding.AwayFromZero)
            .ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>Reads an amount like 156.50, 156,5 or 156; anything else is refused.</summary>
    public static bool TryParse(string? text, out decimal amount)
    {
        amount = default;
        if (string.IsNullOrEmpty(text))
            return false;

        var normalized = text.Replace(',', '.');
        var dot = normalized.IndexOf('.');
        if (dot != normalized.LastIndexOf('.'))
            return false;
        if (dot >= 0)
        {
            var decimals = normalized.Length - dot - 1;
            if (decimals > 2 || decimals == 0)
                return false;
        }
        if (dot == 0)
            return false;
        // Signs, spaces and letters fail here, before decimal.TryParse could read them.
        if (!normalized.All(c => char.IsAsciiDigit(c) || c == '.'))
            return false;

        return decimal.TryParse(
            normalized, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount);
    }
}
