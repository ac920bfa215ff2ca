/*
 * Works like ServiceMenuLocker, but its minute scale starts at lock number 4. For example, lock 5
 * lasts 5 minutes and lock 7 lasts 30.
 */
namespace Galdelin.Kiosk.AuthorizeLocker;

public class PersonalAccountSendSmsLocker : ServiceMenuLocker
{
    public PersonalAccountSendSmsLocker( DateTime occuredAt, int lockNumber )
        : base(occuredAt, lockNumber)
    { }

    protected override int GetBlockingDuration() =>
        LockNumber switch
        {
            4 => 1,
            5 => 5,
            6 => 15,
            7 => 30,
            _ => 60
        };
}
