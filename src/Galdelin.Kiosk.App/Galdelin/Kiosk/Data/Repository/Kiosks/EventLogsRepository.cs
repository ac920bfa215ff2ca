/*
 * Records and queries kiosk event log rows, with every public method opening its own context from
 * the factory and disposing it before it returns, so calls share no tracked state. Writes go
 * through AddAsync or Add, which store a new row unless the newest row from the same source
 * already has the same type and payload, except for two exempt event codes. "Newest" always means
 * the highest Id, never the latest TimeOccured. Unsent rows, those whose SendDate is null, are
 * listed oldest first and then stamped by MarkAsSendAsync, and the age-based delete removes only
 * stamped rows.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Kiosks;

/// <summary>
/// The factory is passed to BaseRepository, and every method below creates its context through the
/// inherited KioskDbContextFactory member.
/// </summary>
public class EventLogsRepository(
    IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
{
    /// <summary>
    /// Asynchronously adds an event log entry to the database.
    /// </summary>
    /// <param name="eventSource">The source of the event to be recorded.</param>
    /// <param name="eventType">The type of the event to be recorded.</param>
    /// <param name="binData">Binary data associated with the event.</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <param name="timeOccured">Optional parameter to specify when the event occurred. If not provided, the current time will be used.</param>
    public async Task AddAsync(
        EventSource eventSource,
        EventCode eventType,
        string binData,
        CancellationToken cancellationToken,
        DateTime? timeOccured = null)
    {
        await using KioskDbContext context =
            await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Finds the newest row for this source regardless of its type, so the duplicate check
        // compares against that single row only.
        EventLog? lastEventLog = await context.EventLogs
            .Where(x => x.Source == eventSource)
            .OrderByDescending(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // The two exempt codes are always inserted, and any other code is skipped only when it
        // repeats the last row's type and BinData. For example, if the source's last row is (A,
        // "x"), then adding (A, "x") stores nothing and adding (A, "y") stores a row. A sequence
        // A, B, A stores all three, because each add is compared only with the row just before it.
        if (eventType is EventCode.VendotekReceiptWasNotPrinted or EventCode.VendotekReaderStateChange ||
            (lastEventLog == null ||
             lastEventLog.Type != eventType ||
             lastEventLog.BinData != binData))
        {
            EventLog eventLog = new()
            {
                Source = eventSource,
                Type = eventType,
                BinData = binData,
                TimeOccured = timeOccured ?? DateTime.Now
            };

            context.EventLogs.Add(eventLog);

            // Saving happens only inside the branch, so a skipped duplicate never touches the
            // database.
            await context.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Adds an event log entry to the database.
    /// </summary>
    /// <param name="eventSource">The source of the event.</param>
    /// <param name="eventType">The type of the event.</param>
    /// <param name="binData">Additional binary data related to the event.</param>
    /// <param name="timeOccured">The time when the event occurred. If not provided, the current time will be used.</param>
    public void Add(
        EventSource eventSource,
        EventCode eventType,
        string binData,
        DateTime? timeOccured = null)
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();

        EventLog? lastEventLog = context.EventLogs
            .Where(x => x.Source == eventSource)
            .OrderByDescending(x => x.Id)
            .FirstOrDefault();

        // Applies the same rule as AddAsync through a switch, so the exempt codes and the
        // comparison must be kept the same in both methods.
        switch (eventType)
        {
            case EventCode.VendotekReceiptWasNotPrinted:
            case EventCode.VendotekReaderStateChange:
                break;

            default:
                if (lastEventLog is not null &&
                    lastEventLog.Type == eventType &&
                    lastEventLog.BinData == binData)
                {
                    // Leaves before anything is added, so no row is written and SaveChanges is not
                    // called.
                    return;
                }

                break;
        }

        EventLog eventLog = new()
        {
            Source = eventSource,
            Type = eventType,
            BinData = binData,
            TimeOccured = timeOccured ?? DateTime.Now
        };

        context.EventLogs.Add(eventLog);

        context.SaveChanges();
    }

    /// <summary>
    /// Asynchronously retrieves an event log entry by its source and type.
    /// </summary>
    /// <param name="eventSource">The source of the event.</param>
    /// <param name="eventType">The type of the event.</param>
    /// <param name="cancellationToken">A cancellation token to cancel the operation.</param>
    /// <returns>The event log entry with the specified source and type, or null if no such entry exists.</returns>
    public async Task<EventLog?> GetBySourceAndTypeAsync(
        EventSource eventSource,
        EventCode eventType,
        CancellationToken cancellationToken)
    {
        await using KioskDbContext context =
            await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Returns the newest row by Id that matches both source and type, or null if there is
        // none. AsNoTracking means changes made to the returned entity are never saved.
        EventLog? result = await context.EventLogs
            .Where(x => x.Source == eventSource && x.Type == eventType)
            .OrderByDescending(x => x.Id)
            .AsNoTracking()
            .FirstOrDefaultAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// Asynchronously retrieves the last event log based on the specified event source and optional event type.
    /// </summary>
    /// <param name="eventSource">The source of the event to filter event logs by.</param>
    /// <param name="eventType">The optional type of the event to further filter event logs by.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>The last event log that matches the specified event source and type, or null if no matching event log is found.</returns>
    public async Task<EventLog?> GetLastEventLogAsync(
        EventSource eventSource,
        EventCode? eventType,
        CancellationToken cancellationToken)
    {
        await using KioskDbContext context =
            await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        var query = context.EventLogs
            .AsNoTracking()
            .Where(x => x.Source == eventSource);

        // A null eventType drops the type filter and returns the newest row of any type from the
        // source. With a value, the result matches GetBySourceAndTypeAsync.
        if (eventType.HasValue)
        {
            query = query.Where(x => x.Type == eventType.Value);
        }

        EventLog? result = await query.OrderByDescending(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// Retrieves a list of event logs that are ready to be sent (i.e., those with a null SendDate).
    /// </summary>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <returns>A list of event logs that are ready to be sent.</returns>
    public async Task<List<EventLog>> GetReadyToSendAsync(CancellationToken cancellationToken)
    {
        await using KioskDbContext context =
            await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Ordering by ascending Id returns the oldest unsent rows first. When every row has a
        // SendDate, the result is an empty list, not null.
        List<EventLog> result = await context.EventLogs.Where(x => x.SendDate == null)
            .OrderBy(x => x.Id)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// Marks the specified event logs as sent by updating their SendDate property.
    /// </summary>
    /// <param name="eventLogIds">An array of event log IDs to be marked as sent.</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task MarkAsSendAsync(int[] eventLogIds, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        // ExecuteUpdateAsync runs a single update statement straight against the database, with no
        // change tracking and no SaveChanges. Ids that match no row are ignored, and an empty
        // array updates nothing.
        await context.EventLogs
            .Where(log => eventLogIds.Contains(log.Id))
            .ExecuteUpdateAsync(
                setters => setters.SetProperty(x => x.SendDate, DateTime.Now),
                cancellationToken);
    }

    /// <summary>
    /// Asynchronously deletes the event log entry with the specified ID.
    /// </summary>
    /// <param name="eventLogId">The ID of the event log entry to delete.</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task DeleteFirstAsync(int eventLogId, CancellationToken cancellationToken)
    {
        await using KioskDbContext context =
            await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Removes at most the one row with this Id. An Id that matches nothing deletes nothing and
        // raises no error, because the affected-row count is discarded.
        await context.EventLogs.Where(x => x.Id == eventLogId)
            .ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Deletes sent event logs that occurred earlier than the specified date and time.
    /// </summary>
    /// <param name="dateTime">The date and time to compare against the time the event logs occurred.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous delete operation.</returns>
    public async Task DeleteEventLogsWithSendDateBeforeAsync(DateTime dateTime, CancellationToken cancellationToken)
    {
        await using KioskDbContext context =
            await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // The cutoff is compared with TimeOccured using a strict less-than, and unsent rows are
        // kept whatever their age. With a cutoff of 10:00, a row from 09:00 that was sent is
        // deleted, a row from 09:00 that was not sent stays, and a row from exactly 10:00 stays.
        await context.EventLogs.Where(x => x.TimeOccured < dateTime &&
                                           x.SendDate != null)
            .ExecuteDeleteAsync(cancellationToken);
    }
}
