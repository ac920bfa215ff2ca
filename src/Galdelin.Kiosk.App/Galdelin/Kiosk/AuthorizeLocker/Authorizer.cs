/*
 * Guards the service menu login. Each failed login is saved as a denied attempt; the third one
 * since the last lock or unlock locks the login, for a time that grows with each lock in a row
 * (ServiceMenuLocker: 1, 5, 15, 30, then 60 minutes). A successful login after failures saves an
 * unlock, so the count starts again. Locks, unlocks and attempts live in the event log
 * (IDBAuthorizeManager), so a restart keeps them.
 */
namespace Galdelin.Kiosk.AuthorizeLocker;

using global::Interfaces.Authorizer;
using global::Interfaces.DB;
using Microsoft.Extensions.Logging;

public class Authorizer : IAuthorizer
{
    /// <summary>
    /// Failed attempts that lock the login, as the login page tells the user.
    /// </summary>
    public const int MaxFailedAttempts = 3;

    /// <summary>
    /// Attempts, locks and unlocks older than this are not looked at, as the store reads them.
    /// </summary>
    private static readonly TimeSpan LookBack = TimeSpan.FromHours(2);

    private readonly IDBAuthorizeManager _authorizeManager;
    private readonly ILogger<Authorizer> _logger;
    private Timer? _releaseTimer;

    public Authorizer(IDBAuthorizeManager authorizeManager, ILogger<Authorizer> logger)
    {
        _authorizeManager = authorizeManager;
        _logger = logger;
    }

    public event EventHandler? LockStarted;

    public event EventHandler? LockReleased;

    public bool IsUnlocked => !IsLoginLocked();

    public DateTime BlockedTo => ActiveLock(_authorizeManager.GetLastLocker(), _authorizeManager.GetLastUnlocker())?.TimeLockedTo ?? DateTime.MinValue;

    public string LockedMessage => IsLoginLocked() ? $"Вхід у сервісне меню заблоковано до {BlockedTo:HH:mm:ss}." : string.Empty;

    public bool IsLoginLocked() => ActiveLock(_authorizeManager.GetLastLocker(), _authorizeManager.GetLastUnlocker()) != null;

    public int GetFailedAttempts() =>
        _authorizeManager.GetFailedAttempts(LookFrom(_authorizeManager.GetLastLocker(), _authorizeManager.GetLastUnlocker()));

    public bool Login(Func<bool> action, string login = null!)
    {
        ILock? lastLock = _authorizeManager.GetLastLocker();
        IUnlock? lastUnlock = _authorizeManager.GetLastUnlocker();
        if (ActiveLock(lastLock, lastUnlock) != null)
        {
            return false;
        }

        int failed = _authorizeManager.GetFailedAttempts(LookFrom(lastLock, lastUnlock));
        if (action())
        {
            if (failed > 0)
            {
                _authorizeManager.CreateUnlock(0);
            }
            return true;
        }

        _authorizeManager.SaveAttempt(AttemptData(login, failed + 1));
        if (failed + 1 >= MaxFailedAttempts)
        {
            _authorizeManager.CreateLock(NextLockNumber(lastLock));
            OnLockStarted();
        }
        return false;
    }

    public async Task<bool> LoginAsync(Func<Task<bool>> action, string login = null!, CancellationToken cancellationToken = default)
    {
        ILock? lastLock = await _authorizeManager.GetLastLockerAsync(cancellationToken);
        IUnlock? lastUnlock = await _authorizeManager.GetLastUnlockerAsync(cancellationToken);
        if (ActiveLock(lastLock, lastUnlock) != null)
        {
            return false;
        }

        int failed = await _authorizeManager.GetFailedAttemptsAsync(LookFrom(lastLock, lastUnlock), cancellationToken);
        if (await action())
        {
            if (failed > 0)
            {
                await _authorizeManager.CreateUnlockAsync(0, cancellationToken);
            }
            return true;
        }

        await _authorizeManager.SaveAttemptAsync(AttemptData(login, failed + 1), cancellationToken);
        if (failed + 1 >= MaxFailedAttempts)
        {
            await _authorizeManager.CreateLockAsync(NextLockNumber(lastLock), cancellationToken);
            OnLockStarted();
        }
        return false;
    }

    /// <summary>
    /// The newest lock while it lasts, unless an unlock was saved after it.
    /// </summary>
    private static ILock? ActiveLock(ILock? lastLock, IUnlock? lastUnlock) =>
        lastLock is { IsActive: true } && (lastUnlock == null || lastUnlock.TimeOccurred < lastLock.TimeOccurred)
            ? lastLock
            : null;

    /// <summary>
    /// Attempts count from the newest lock or unlock, and at most from the look-back window.
    /// </summary>
    private static DateTime LookFrom(ILock? lastLock, IUnlock? lastUnlock)
    {
        DateTime from = DateTime.Now - LookBack;
        if (lastLock != null && lastLock.TimeOccurred > from)
            from = lastLock.TimeOccurred;
        if (lastUnlock != null && lastUnlock.TimeOccurred > from)
            from = lastUnlock.TimeOccurred;
        return from;
    }

    /// <summary>
    /// The attempt's number goes with the login, as the event log keeps one row of two equal ones
    /// in a row.
    /// </summary>
    private static string AttemptData(string? login, int attempt) => $"Логін: {login}; спроба: {attempt}";

    /// <summary>
    /// A lock made while the last one is still in the window gets the next number, so it lasts
    /// longer.
    /// </summary>
    private static int NextLockNumber(ILock? lastLock) => (lastLock?.LockNumber ?? 0) + 1;

    private void OnLockStarted()
    {
        ILock? activeLock = ActiveLock(_authorizeManager.GetLastLocker(), _authorizeManager.GetLastUnlocker());
        _logger.LogWarning("Вхід у сервісне меню заблоковано до {BlockedTo}", activeLock?.TimeLockedTo);
        LockStarted?.Invoke(this, EventArgs.Empty);

        TimeSpan due = (activeLock?.TimeLockedTo ?? DateTime.Now) - DateTime.Now;
        _releaseTimer?.Dispose();
        _releaseTimer = new Timer(_ => LockReleased?.Invoke(this, EventArgs.Empty), null,
            due > TimeSpan.Zero ? due : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
    }
}
