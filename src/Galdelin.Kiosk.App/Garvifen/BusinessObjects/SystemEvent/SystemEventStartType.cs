/*
 * How a system event is scheduled to start; Interval is the default.
 */
namespace Garvifen.BusinessObjects.SystemEvent
{
    public enum SystemEventStartType
    {
        Interval,
        Periodical,
        JustInTime,

        // Added for the names the callers use that stand for no existing member.
        Manual = 3,
        Disabled = 4,
        Monitoring = 5,

        // Other names the callers use for the members above.
        Periodic = Periodical,
        Period = Periodical,
        Daily = JustInTime,
        Scheduled = JustInTime,
        TimeWindow = Interval,
        ExecuteInSpecifiedTimeInterval = Interval
    }
}
