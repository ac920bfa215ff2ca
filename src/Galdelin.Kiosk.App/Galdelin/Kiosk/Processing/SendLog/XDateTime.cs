/*
 * Parses a date string with the current culture first and, only if that fails, with each named
 * culture in turn, stopping at the first success.
 */
using System;
using System.Globalization;

namespace Galdelin.Kiosk.Processing.SendLog;

#nullable disable
public class XDateTime
{
    public static bool TryParse(string value, string[] cultures, out DateTime outValue)
    {
        bool result = DateTime.TryParse(value, out outValue);
        if (!result)
        {
            foreach (string culture in cultures)
            {
                // An unknown culture name makes CreateSpecificCulture throw, which ends the whole
                // parse.
                var cl = CultureInfo.CreateSpecificCulture(culture);
                result = DateTime.TryParse(value, cl, System.Globalization.DateTimeStyles.None, out outValue);
                if (result)
                    break;
            }
        }

        return result;
    }
}
