/*
 * A lock that lasts a number of minutes chosen by its lock number, counted from when it occurred.
 * IsActive reads the clock on every call, so the lock ends by itself.
 */
namespace Galdelin.Kiosk.AuthorizeLocker;

using global::Interfaces.Authorizer;

public class ServiceMenuLocker : ILock
{
    public ServiceMenuLocker( DateTime timeOccured, int lockNumber )
    {
        LockNumber = lockNumber;
        TimeOccurred = timeOccured;
    }

    /// <summary>
    /// Example: lock number 2 made at 10:00 is locked until 10:05, and lock 9 made then is locked
    /// until 11:00.
    /// </summary>
    public DateTime TimeLockedTo => TimeOccurred.AddMinutes(GetBlockingDuration());
    public bool IsActive => TimeLockedTo > DateTime.Now;
    public int LockNumber { get; }
    public DateTime TimeOccurred { get; }

    protected virtual int GetBlockingDuration() =>
        LockNumber switch
        {
            1 => 1,
            2 => 5,
            3 => 15,
            4 => 30,
            _ => 60
        };
}
