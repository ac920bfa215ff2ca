/*
 * Text the service menu's time boxes show and take back: a time span as whole minutes ("15"), and
 * minutes of the day as "HH:mm" ("07:30" is 450). Text that does not parse gives zero.
 */
using System.Globalization;

namespace Galdelin.Kiosk.App.BlazorApp.Converters;

public static class TimeConverters
{
    public static string TimeSpanToMinutesString(TimeSpan value) => ((int)value.TotalMinutes).ToString(CultureInfo.InvariantCulture);

    public static TimeSpan MinutesToTimeSpanString(string value) =>
        int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int minutes) ? TimeSpan.FromMinutes(minutes) : TimeSpan.Zero;

    public static string MinutesToTimeString(double minutes) => TimeSpan.FromMinutes(minutes).ToString(@"hh\:mm", CultureInfo.InvariantCulture);

    public static int TimeStringToMinutes(string value) => (int)TimeStringToDoubleMinutes(value);

    public static double TimeStringToDoubleMinutes(string value) =>
        TimeSpan.TryParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture, out TimeSpan time) ? time.TotalMinutes : 0;
}
