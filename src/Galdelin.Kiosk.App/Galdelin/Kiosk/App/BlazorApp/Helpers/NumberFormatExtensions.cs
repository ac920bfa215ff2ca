/*
 * Number helpers of the screens: a decimal in the kiosk's culture (two decimals unless a format is
 * given), and an integer less another.
 */
using Galdelin.Kiosk.CommonExtentions.Format;

namespace Galdelin.Kiosk.App.BlazorApp.Helpers;

public static class NumberFormatExtensions
{
    public static string FormatNumber(this decimal value, string format = "N2") =>
        value.ToString(format, ToStringHelper.Culture);

    public static int Minuses(this int value, int subtrahend) => value - subtrahend;
}
