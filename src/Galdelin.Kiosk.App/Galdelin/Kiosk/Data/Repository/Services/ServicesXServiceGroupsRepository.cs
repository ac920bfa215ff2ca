/*
 * Reads and replaces the links between services and service groups, keyed by service rather than
 * by group. Get returns an untracked query on the base context. UpdateAsync uses a fresh context
 * to delete all existing rows for each service in the input, then inserts the supplied rows.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public class ServicesXServiceGroupsRepository : BaseRepository
    {
        public ServicesXServiceGroupsRepository(IKioskDbContextFactory kioskDbContextFactory)
            : base(kioskDbContextFactory)
        {
        }

        public IQueryable<ServicesXServiceGroups> Get()
        {
            return DbContext.ServicesXServiceGroups.AsNoTracking();
        }

        public async Task UpdateAsync(List<ServicesXServiceGroups> servicesXServiceGroups, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

            // Repeated service ids are harmless, since Contains below simply matches them.
            var ids = servicesXServiceGroups
                .Select(x => x.ServiceId)
                .ToList();

            await context.ServicesXServiceGroups
                .Where(x => ids.Contains(x.ServiceId))
                .ExecuteDeleteAsync(cancellationToken);

            await context.ServicesXServiceGroups
                .AddRangeAsync(servicesXServiceGroups, cancellationToken);

            // The new rows are written only here. The delete above has already been executed as a
            // separate statement.
            await context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);
        }
    }
}
