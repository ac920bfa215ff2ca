/*
 * Reads, replaces and prunes service groups, each method using a short-lived context from the
 * factory. Both reads carry a 24-hour caching attribute and return untracked lists, one of them
 * without hidden groups. Replacement deletes matching ids in the database before the new rows are
 * added, and pruning removes groups that no service points to.
 */
using CacheManager;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Services;

public class ServiceGroupsRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory), IServiceGroupsRepository
{
    private const int CacheDuration = 24;
    private const CacheUnit CacheDurationUnit = CacheUnit.Hours;

    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<List<ServiceGroup>> GetAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        return await context.ServiceGroups.AsNoTracking().ToListAsync(token);
    }

    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<List<ServiceGroup>> GetToShowAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        return await context.ServiceGroups.Where(x => !x.IsHidden).AsNoTracking().ToListAsync(token);
    }

    public async Task UpdateAsync(List<ServiceGroup> groups, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        // capture ids
        var ids = groups.Select(x => x.Id).ToList();

        // remove old ones
        await context.ServiceGroups.Where(x => ids.Contains(x.Id)).ExecuteDeleteAsync(cancellationToken);

        // add new ones
        context.ServiceGroups.AddRange(groups);

        await context.SaveChangesAsync(cancellationToken);

        await transaction.CommitAsync(cancellationToken);
    }

    public async Task ClearGroupsAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        // A group is deleted only when no service row has its id as ServiceGroupId, whether the
        // group is hidden or not.
        await context.ServiceGroups.Where(g => !context.Services.Any(s => s.ServiceGroupId == g.Id)).ExecuteDeleteAsync(token);
    }
}
