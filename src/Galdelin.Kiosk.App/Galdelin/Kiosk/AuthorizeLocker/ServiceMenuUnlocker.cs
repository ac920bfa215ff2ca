/*
 * An unlock window of DurationInMinutes, starting at TimeOccurred. With the default duration of 0,
 * it ends at the moment it occurred.
 */
namespace Galdelin.Kiosk.AuthorizeLocker;

using global::Interfaces.Authorizer;

public class ServiceMenuUnlocker : IUnlock
{
    public ServiceMenuUnlocker( DateTime timeOccurred, int duration = 0 )
    {
        TimeOccurred = timeOccurred;
        DurationInMinutes = duration;
    }

    public DateTime TimeUnlockedTo => TimeOccurred.AddMinutes(DurationInMinutes);

    /// <summary>
    /// Uses local time, so TimeOccurred must also be local time for this comparison to hold.
    /// </summary>
    public bool IsActive => TimeUnlockedTo > DateTime.Now;

    public int DurationInMinutes { get; }

    public DateTime TimeOccurred { get; }
}
