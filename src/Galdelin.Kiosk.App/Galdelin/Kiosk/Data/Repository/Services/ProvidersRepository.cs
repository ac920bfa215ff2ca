/*
 * Replaces Provider rows by deleting any stored rows with the incoming ids and inserting the given
 * objects again.
 */
using Microsoft.EntityFrameworkCore;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using System.Threading;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public class ProvidersRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
    {
        public async Task UpdateAsync(List<Provider> providers, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            // The ids are collected into a list first so the delete can filter on them in one
            // statement. Providers not in the list are kept, and an empty list changes nothing.
            var ids = providers.Select(x => x.Id).ToList();
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            await context.Providers.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
            context.Providers.AddRange(providers);
            
            await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
