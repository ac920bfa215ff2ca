/*
 * Replaces stored currencies by id: rows whose ids appear in the incoming list are deleted, then
 * the list is inserted, so currencies absent from the list stay as they are.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Payments;

public class CurrenciesRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
{
    public async Task UpdateAsync(List<Currency> currencies, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        List<int> ids = currencies.Select(x => x.Id).ToList();

        // ExecuteDeleteAsync runs as SQL at once, outside change tracking, so the old rows are
        // gone before SaveChangesAsync inserts the new ones; both commit together.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        await context.Currencies
            .Where(x => ids.Contains(x.Id))
            .ExecuteDeleteAsync(cancellationToken);

        context.Currencies.AddRange(currencies);

        await context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
    }
}
