/*
 * Formats decimals as money using one shared copy of the uk-UA culture with no currency symbol, a
 * dot as the decimal separator and thousands grouped by a space, so C2 renders the digits of
 * 1234.5m as 1 234.50.
 */
using System.Globalization;

namespace Galdelin.Kiosk.CommonExtentions.Format
{
    public static class ToStringHelper
    {
        public static CultureInfo Culture => CustomCulture.Culture;
        public static string ToMoneyString(this decimal value, string format = "C2")
        {
            return value.ToString(format, CustomCulture.Culture);
        }
        public static string ToMoneyString(this decimal? value, string format = "C2")
        {
            // A null amount is formatted as zero, giving 0.00.
            return value.GetValueOrDefault().ToString(format, CustomCulture.Culture);
        }
    }
    internal static class CustomCulture
    {
        public static CultureInfo Culture;
        static CustomCulture()
        {
            // GetCultureInfo returns a read-only instance, so it is cloned before its number
            // format is changed.
            Culture = (CultureInfo)CultureInfo.GetCultureInfo("uk-UA").Clone();
            Culture.NumberFormat.CurrencySymbol = string.Empty; // прибирає знак валюти
            Culture.NumberFormat.NumberDecimalSeparator = ".";  // роздільник крапка
            Culture.NumberFormat.CurrencyDecimalSeparator = ".";
            Culture.NumberFormat.NumberGroupSeparator = " ";    // розділення тисяч пробілом
            Culture.NumberFormat.CurrencyGroupSeparator = " ";  // розділення тисяч пробілом
        }
    }
}
