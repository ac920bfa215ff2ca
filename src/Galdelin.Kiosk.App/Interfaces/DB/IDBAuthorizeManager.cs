/*
 * The service menu's sign-in records: failed attempts, locks after too many of them and unlocks.
 */
using Interfaces.Authorizer;

namespace Interfaces.DB;

/// <summary>
/// Every operation comes as a blocking method and an async twin. The twin adds an optional
/// cancellation token and otherwise takes the same parameters.
/// </summary>
public interface IDBAuthorizeManager
{
    void CreateLock(int number);

    Task CreateLockAsync(int number, CancellationToken cancellationToken = default);

    void CreateUnlock(int duration);

    Task CreateUnlockAsync(int duration, CancellationToken cancellationToken = default);

    /// <summary>
    /// The count depends on the dateLookFrom argument, so the caller decides how far back failed
    /// attempts are counted.
    /// </summary>
    int GetFailedAttempts(DateTime dateLookFrom);

    Task<int> GetFailedAttemptsAsync(DateTime dateLookFrom, CancellationToken cancellationToken = default);

    /// <summary>
    /// The last lock is returned as an ILock and the last unlock as an IUnlock. Both types come
    /// from the imported Interfaces.Authorizer namespace.
    /// </summary>
    ILock GetLastLocker();

    Task<ILock> GetLastLockerAsync(CancellationToken cancellationToken = default);

    IUnlock GetLastUnlocker();

    Task<IUnlock> GetLastUnlockerAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// An attempt is saved as one string, binData, and not as a typed record.
    /// </summary>
    void SaveAttempt(string binData);

    Task SaveAttemptAsync(string binData, CancellationToken cancellationToken = default);

    DateTime GetLastFailedAuthorizeAttempt();

    Task<DateTime> GetLastFailedAuthorizeAttemptAsync(CancellationToken cancellationToken = default);
}
