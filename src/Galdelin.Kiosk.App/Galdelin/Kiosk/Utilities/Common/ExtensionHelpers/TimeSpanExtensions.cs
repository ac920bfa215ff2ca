/*
 * A time of day as hours and minutes, e.g. 07:30 (the light-theme period in the event log).
 */
namespace Galdelin.Kiosk.Utilities.Common.ExtensionHelpers;

public static class TimeSpanExtensions
{
    public static string ToStringHHmm(this TimeSpan time) => time.ToString(@"hh\:mm");
}
