/*
 * Converts nullable second counts to TimeSpan, giving null or a supplied default when no count is
 * given; 90 becomes 1 minute 30 seconds.
 */
using System;

namespace Galdelin.Kiosk.CommonExtentions.ExtensionHelpers
{
    public static class IntExtentions
    {
        public static TimeSpan? ToTimeSpanFromSeconds(this int? seconds) 
        {
            return seconds.HasValue ? TimeSpan.FromSeconds(seconds.Value) : null;
        }
        public static TimeSpan ToTimeSpanFromSeconds(this int? seconds, TimeSpan defaultValue)
        {
            if(seconds is null) return defaultValue;
            return TimeSpan.FromSeconds(seconds.Value);
        }
    }
}
