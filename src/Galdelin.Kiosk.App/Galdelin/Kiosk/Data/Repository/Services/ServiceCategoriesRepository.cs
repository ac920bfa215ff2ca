/*
 * Reads and replaces service categories, each call opening its own context from the factory and
 * disposing it when done. Reads are untracked, and updates swap stored rows for incoming ones by
 * id.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Services;

public class ServiceCategoriesRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
{
    public async Task<List<ServiceCategory>> GetAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        return await context.ServiceCategories.AsNoTracking().ToListAsync(token);
    }

    /// <summary>
    /// Rows whose ids appear in the list are loaded, marked for removal and replaced by the
    /// incoming objects, all in one SaveChangesAsync. Categories not in the list stay, and an empty
    /// list changes nothing.
    /// </summary>
    public async Task UpdateAsync(List<ServiceCategory> categories, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // capture ids
        var ids = categories.Select(x => x.Id).ToList();

        // remove old ones
        var removeRange = await context.ServiceCategories.Where(x => ids.Contains(x.Id)).ToListAsync(cancellationToken);
        context.ServiceCategories.RemoveRange(removeRange);

        // add new ones
        context.ServiceCategories.AddRange(categories);

        await context.SaveChangesAsync(cancellationToken);
    }
}
