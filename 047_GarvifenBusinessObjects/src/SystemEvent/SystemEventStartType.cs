/*
 * How a system event is scheduled to start; Interval is the default.
 */
namespace Garvifen.BusinessObjects.SystemEvent
{
    public enum SystemEventStartType
    {
        Interval,
        Periodical,
        JustInTime
    }
}
