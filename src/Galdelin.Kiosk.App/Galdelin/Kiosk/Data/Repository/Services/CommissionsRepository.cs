/*
 * Saves Commission rows, with each call using its own context and a single SaveChanges.
 */
using System.Threading;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;

namespace Galdelin.Kiosk.Data.Repository.Services;

public class CommissionsRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
{
    /// <summary>
    /// Commissions with a key set are tracked as modified, so they must already exist; an update
    /// that touches no row makes SaveChanges throw.
    /// </summary>
    public async Task UpdateAsync(List<Commission> commissions, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        context.Commissions.UpdateRange(commissions);
        
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A key that is already stored makes the save fail.
    /// </summary>
    public async Task AddAsync(List<Commission> commissions, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        
        context.Commissions.AddRange(commissions);
        
        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }
}
