/*
 * Reads and replaces the links between services and buttons. Get returns an untracked query on the
 * base context. UpdateAsync opens its own short-lived context, deletes every existing row for the
 * buttons named in the input, then inserts the given rows.
 */
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public class ServicesXButtonsRepisitory : BaseRepository
    {
        public ServicesXButtonsRepisitory(IKioskDbContextFactory kioskDbContextFactory)
            : base(kioskDbContextFactory)
        {
        }

        public IQueryable<ServicesXButtons> Get()
        {
            return DbContext.ServicesXButtons.AsNoTracking();
        }

        public async Task UpdateAsync(List<ServicesXButtons> servicesXButtons, CancellationToken cancellationToken)
        {
            // This context belongs to this method only and is disposed when it returns.
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            var ids = servicesXButtons
                .Select(x => x.ButtonId)
                .ToList();

            // Runs at once as its own statement. For example, input for buttons 3 and 5 removes
            // all their rows, even ones not resupplied. Empty input deletes nothing.
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

            await context.ServicesXButtons
                .Where(x => ids.Contains(x.ButtonId))
                .ExecuteDeleteAsync(cancellationToken);

            await context.ServicesXButtons
                .AddRangeAsync(servicesXButtons, cancellationToken);

            await context.SaveChangesAsync(cancellationToken);

            await transaction.CommitAsync(cancellationToken);
        }
    }
}
