/*
 * Keeps returned-banknote rows, each moving from unsent (TimeSent null) to sent (TimeSent set to
 * local time) to deleted. Every method opens its own context from the factory and disposes it
 * before returning, so no tracked state carries between calls.
 */
using System.Linq;
using Galdelin.Kiosk.Data.Model.Kiosks;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Interfaces.DB;
using Galdelin.Kiosk.Utilities.Common.ExtensionHelpers;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Payments;

public class BillsReturnHistoryRepository(IKioskDbContextFactory kioskDbContextFactory)
    : BaseRepository(kioskDbContextFactory), IBillsReturnHistoryManager
{
    public async Task AddReturnBillToHistoryAsync(long cassId, long? payId, decimal? denom, DateTime? returnedAt = null,
        CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        await context.BillsReturnHistory.AddAsync(new BillsReturnHistory
        {
            CassId = cassId,
            PayId = payId.ForceNullIfDefault(),
            Denomination = denom,
            ReturnedAt = returnedAt ?? DateTime.Now
        }, cancellationToken);
        await context.SaveChangesAsync(cancellationToken);
    }

    public async Task<List<BillsReturnHistory>> GetReturnBillToHistoryToSendAsync(
        CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        return await context.BillsReturnHistory
            .AsNoTracking()
            .Where(x => x.TimeSent == null)
            .ToListAsync(cancellationToken);
    }

    public async Task MarkReturnBillAsSentAsync(long returnBillId, CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        // Runs one UPDATE in the database without loading the row. An unknown id changes zero rows
        // and raises no error, and an already-sent row gets a new timestamp.
        await context.BillsReturnHistory
            .Where(x => x.Id == returnBillId)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.TimeSent, _ => DateTime.Now), cancellationToken);
    }

    public async Task MarkReturnBillAsSentAsync(IEnumerable<long> returnBillIds,
        CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        await context.BillsReturnHistory
            .Where(x => returnBillIds.Contains(x.Id))
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.TimeSent, _ => DateTime.Now), cancellationToken);
    }

    public async Task DeleteBillsReturnHistoryWithSendDateBeforeAsync(DateTime dateTime,
        CancellationToken cancellationToken = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
        await context.BillsReturnHistory
            .Where(x => x.TimeSent != null && x.TimeSent < dateTime)
            .ExecuteDeleteAsync(cancellationToken);
    }
}
