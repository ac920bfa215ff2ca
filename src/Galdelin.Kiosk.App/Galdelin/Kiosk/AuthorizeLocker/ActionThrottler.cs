/*
 * Counts repeated actions per key. When the count reaches the limit, it stores a timed lock for
 * that key instead of saving the new count, and IsActionAvailable checks that lock.
 */
namespace Galdelin.Kiosk.AuthorizeLocker;

using global::Interfaces.Authorizer;
using global::Utilities.DataStructures;

public class ActionThrottler : IActionThrottler
{
    private readonly ExpirationDictionary<int> _actionsCountStorage;
    private readonly ExpirationDictionary<ILock> _locksStorage;

    public ActionThrottler()
    {
        _locksStorage = new ExpirationDictionary<ILock>();
        _actionsCountStorage = new ExpirationDictionary<int>();
    }

    public virtual void AddActionToHistory( string actionKey, int? maxActionCountValue = 3 )
    {
        var actionCount = _actionsCountStorage.Get(actionKey) + 1;
        // With the default limit of 3, the third call locks the key with lock number 3. A null
        // limit makes this comparison false, so that key is never locked.
        if ( actionCount >= maxActionCountValue )
        {
            _locksStorage.Add(actionKey, new PersonalAccountSendSmsLocker(DateTime.Now, actionCount));

            return;
        }

        _actionsCountStorage.Add(actionKey, actionCount);
    }

    /// <summary>
    /// A key is available when it has no lock or its lock has expired.
    /// </summary>
    public virtual bool IsActionAvailable( string actionKey ) => _locksStorage.Get(actionKey)?.IsActive != true;
}
