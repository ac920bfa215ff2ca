/*
 * Records terminal lock, unlock and denied-access events as GUI-source rows through the event-log
 * repository, and reads the same EventLogs table directly to count denials and to rebuild the
 * newest lock or unlock. All writes go through the lazily resolved EventLogsRepository. Every read
 * opens its own KioskDbContext from the factory and disposes it before returning. Each operation
 * has a synchronous and an asynchronous twin with the same filters. The lock number and unlock
 * duration are stored as text in BinData and parsed back on read.
 */
using Galdelin.Kiosk.AuthorizeLocker;
using Galdelin.Kiosk.Common.Interfaces.DI;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.Authorizer;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Kiosks;

/// <summary>
/// Keeps no query state between calls, so each method can be called on its own in any order.
/// </summary>
public class AuthorizeRepository : BaseRepository, IDBAuthorizeManager
{
    private readonly IServiceResolver _serviceResolver;
    /// <summary>
    /// Stays null until the first write, then holds the resolved repository for every later write
    /// on this instance.
    /// </summary>
    private EventLogsRepository? _eventLogsRepository;
    protected EventLogsRepository EventLogsRepository =>
        _eventLogsRepository ??= _serviceResolver.Resolve<EventLogsRepository>();


    public AuthorizeRepository(IKioskDbContextFactory kioskDbContextFactory,
        IServiceResolver serviceResolver) : base(kioskDbContextFactory)
    {
        _serviceResolver = serviceResolver;
    }

    public void CreateLock(int number)
    {
        // The number is stored as decimal text, so 5 becomes "5" in BinData, which the lock
        // readers parse back.
        EventLogsRepository.Add(EventSource.GUI, EventCode.TerminalLockerCreated, number.ToString());
    }

    public async Task CreateLockAsync(int number, CancellationToken cancellationToken = default)
    {
        await EventLogsRepository.AddAsync(EventSource.GUI, EventCode.TerminalLockerCreated, number.ToString(), cancellationToken);
    }

    public void CreateUnlock(int duration)
    {
        // The duration is stored as decimal text in BinData, which the unlock readers turn back
        // into an int.
        EventLogsRepository.Add(EventSource.GUI, EventCode.TerminalUnlockerCreated, duration.ToString());
    }

    public async Task CreateUnlockAsync(int duration, CancellationToken cancellationToken = default)
    {
        await EventLogsRepository.AddAsync(EventSource.GUI, EventCode.TerminalUnlockerCreated, duration.ToString(), cancellationToken);
    }

    public int GetFailedAttempts(DateTime dateLookFrom)
    {
        using (KioskDbContext kioskDb = KioskDbContextFactory.CreateDbContext())
        {
            // The lower bound is exclusive, so a denial logged exactly at dateLookFrom is not
            // counted; rows are matched only by code, whatever their source.
            var value = kioskDb.EventLogs.Count(x => x.TimeOccured > dateLookFrom && x.Type == EventCode.TerminalAccessDenied);

            return value;
        }
    }

    public async Task<int> GetFailedAttemptsAsync(DateTime dateLookFrom, CancellationToken cancellationToken = default)
    {
        await using KioskDbContext kioskDb = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        return await kioskDb.EventLogs.CountAsync(x => x.TimeOccured > dateLookFrom && x.Type == EventCode.TerminalAccessDenied, cancellationToken);
    }

    public ILock GetLastLocker()
    {
        using (KioskDbContext kioskDb = KioskDbContextFactory.CreateDbContext())
        {
            // The cutoff is 120 minutes before the current local time, and rows at exactly the
            // cutoff are excluded.
            DateTime twoHoursAgo = DateTime.Now.AddMinutes(-2 * 60);

            var values = kioskDb.EventLogs
                .Where(x => x.TimeOccured > twoHoursAgo && x.Type == EventCode.TerminalLockerCreated)
                .OrderByDescending(x => x.TimeOccured)
                .Select(x => new
                {
                    x.TimeOccured,
                    x.BinData
                })
                .FirstOrDefault();

            // FirstOrDefault yields null when no lock row falls in the window; a row with a
            // default timestamp is treated the same way.
            if (values == null || values.TimeOccured == default)
                return null;

            DateTime time = values.TimeOccured;
            // A lock row with no payload yields null instead of a lock with a made-up number.
            if (string.IsNullOrEmpty(values.BinData))
                return null;

            // The text is parsed as a 16-bit value, so "12" gives 12, while non-numeric text or a
            // value above 32767 throws instead of returning.
            int number = Convert.ToInt16(values.BinData);
            return new ServiceMenuLocker(time, number);
        }
    }

    /// <summary>
    /// Uses the same filter, null rules and parsing as GetLastLocker, but awaits the context
    /// creation and the query.
    /// </summary>
    public async Task<ILock> GetLastLockerAsync(CancellationToken cancellationToken = default)
    {
        await using KioskDbContext kioskDb = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        DateTime twoHoursAgo = DateTime.Now.AddMinutes(-2 * 60);

        var values = await kioskDb.EventLogs
            .Where(x => x.TimeOccured > twoHoursAgo && x.Type == EventCode.TerminalLockerCreated)
            .OrderByDescending(x => x.TimeOccured)
            .Select(x => new
            {
                x.TimeOccured,
                x.BinData
            })
            .FirstOrDefaultAsync(cancellationToken);

        if (values == null || values.TimeOccured == default)
            return null;

        DateTime time = values.TimeOccured;
        if (string.IsNullOrEmpty(values.BinData))
            return null;

        int number = Convert.ToInt16(values.BinData);
        return new ServiceMenuLocker(time, number);
    }

    public IUnlock GetLastUnlocker()
    {
        using (KioskDbContext kioskDb = KioskDbContextFactory.CreateDbContext())
        {
            // This cutoff is 120 minutes before local time, and its bound is inclusive, so a row
            // at exactly the cutoff is still returned.
            DateTime twoHoursAgo = DateTime.Now.AddMinutes(-2 * 60);

            var values = kioskDb.EventLogs
                .Where(x => x.TimeOccured >= twoHoursAgo && x.Type == EventCode.TerminalUnlockerCreated)
                .OrderByDescending(x => x.TimeOccured)
                .Select(x => new
                {
                    x.TimeOccured,
                    x.BinData
                })
                .FirstOrDefault();

            if (values == null || values.TimeOccured == default)
                return null;

            DateTime time = values.TimeOccured;
            // A missing payload gives duration 0 rather than null, so an unlock row without data
            // still produces an unlocker.
            int duration = !string.IsNullOrEmpty(values.BinData)
                ? Convert.ToInt16(values.BinData)
                : 0;
            return new ServiceMenuUnlocker(time, duration);
        }
    }

    /// <summary>
    /// Uses the same local-time inclusive window and zero-duration default as GetLastUnlocker, with
    /// the query awaited.
    /// </summary>
    public async Task<IUnlock> GetLastUnlockerAsync(CancellationToken cancellationToken = default)
    {
        await using KioskDbContext kioskDb = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        DateTime twoHoursAgo = DateTime.Now.AddMinutes(-2 * 60);

        var values = await kioskDb.EventLogs
            .Where(x => x.TimeOccured >= twoHoursAgo && x.Type == EventCode.TerminalUnlockerCreated)
            .OrderByDescending(x => x.TimeOccured)
            .Select(x => new
            {
                x.TimeOccured,
                x.BinData
            })
            .FirstOrDefaultAsync(cancellationToken);

        if (values == null || values.TimeOccured == default)
            return null;

        DateTime time = values.TimeOccured;
        int duration = !string.IsNullOrEmpty(values.BinData)
            ? Convert.ToInt16(values.BinData)
            : 0;
        return new ServiceMenuUnlocker(time, duration);
    }

    public void SaveAttempt(string binData)
    {
        // The payload is stored as given; GetFailedAttempts counts these rows by code alone and
        // ignores the payload.
        EventLogsRepository.Add(EventSource.GUI, EventCode.TerminalAccessDenied, binData);
    }

    public async Task SaveAttemptAsync(string binData, CancellationToken cancellationToken = default)
    {
        await EventLogsRepository.AddAsync(EventSource.GUI, EventCode.TerminalAccessDenied, binData, cancellationToken);
    }

    /// <summary>
    /// Returns the time of the newest denied attempt in the last two hours by local clock, or
    /// throws when there is none.
    /// </summary>
    public DateTime GetLastFailedAuthorizeAttempt()
    {
        using (KioskDbContext kioskDb = KioskDbContextFactory.CreateDbContext())
        {
            DateTime twoHoursAgo = DateTime.Now.AddMinutes(-2 * 60);

            DateTime timeOccured = kioskDb.EventLogs
                .Where(x => x.TimeOccured > twoHoursAgo && x.Type == EventCode.TerminalAccessDenied)
                .OrderByDescending(x => x.TimeOccured)
                .Select(x => x.TimeOccured)
                .FirstOrDefault();
            // Selecting a DateTime makes FirstOrDefault return default when no row matches, so an
            // empty window ends in the exception instead of a return value.
            if (timeOccured == default)
                throw new NullReferenceException("There is no any attempts for 2hrs period in database");

            return timeOccured;
        }
    }

    /// <summary>
    /// Uses the same window and throws the same exception as GetLastFailedAuthorizeAttempt when
    /// nothing matches, with the query awaited.
    /// </summary>
    public async Task<DateTime> GetLastFailedAuthorizeAttemptAsync(CancellationToken cancellationToken = default)
    {
        await using KioskDbContext kioskDb = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        DateTime twoHoursAgo = DateTime.Now.AddMinutes(-2 * 60);

        DateTime timeOccured = await kioskDb.EventLogs
            .Where(x => x.TimeOccured > twoHoursAgo && x.Type == EventCode.TerminalAccessDenied)
            .OrderByDescending(x => x.TimeOccured)
            .Select(x => x.TimeOccured)
            .FirstOrDefaultAsync(cancellationToken);
        if (timeOccured == default)
            throw new NullReferenceException("There is no any attempts for 2hrs period in database");

        return timeOccured;
    }
}
