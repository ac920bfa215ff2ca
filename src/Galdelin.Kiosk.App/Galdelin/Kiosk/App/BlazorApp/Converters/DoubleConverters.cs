/*
 * Text of a number box bound to a double setting: shown with the caller's format, read back with
 * the invariant culture; text that does not parse gives zero.
 */
using System.Globalization;

namespace Galdelin.Kiosk.App.BlazorApp.Converters;

public static class DoubleConverters
{
    public static string ToString(double value, string format) => value.ToString(format, CultureInfo.InvariantCulture);

    public static double FromString(string value) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
}
