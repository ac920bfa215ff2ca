/*
 * Reads payable services from the kiosk database. Each method opens its own short-lived context
 * from KioskDbContextFactory and disposes it before returning, so calls share no state. Filters
 * are added to an IQueryable and run once by ToListAsync, so the database does the filtering.
 * Entities come back untracked and remain usable after their context is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
    {
        /// <summary>
        /// A buttonId of -1 means all buttons. filterInvisible only takes effect together with a
        /// real buttonId, so GetServicesAsync(-1, true) still returns hidden services and those
        /// with group priority -2.
        /// </summary>
        public async Task<List<Service>> GetServicesAsync(int buttonId = -1, bool filterInvisible = false, CancellationToken token = default)
        {
            await using var db = await KioskDbContextFactory.CreateDbContextAsync(token);

            try
            {
                IQueryable<Service> query = db.Services.AsNoTracking();

                // Apply filters
                if (buttonId != -1)
                {
                    query = query.Where(s => s.ParentButtonId == buttonId);

                    if (filterInvisible)
                    {
                        // A service is dropped when its Position has the Invisible flag set,
                        // whatever other flags it carries, or when its GroupPriority is exactly
                        // -2.
                        query = query.Where(s =>
                            !s.Position.HasFlag(Position.Invisible) &&
                            s.GroupPriority != -2);
                    }
                }
                else
                {
                    // Equivalent to IntegrityData || true (just keep everything)
                    query = query.Where(s => s.IntegrityData || true);
                }

                // Project only the fields needed
                var services = await query
                    .Select(s => new Service
                    {
                        Id = s.Id,
                        Activated = s.Activated
                    })
                    .ToListAsync(token);

                // Only Id and Activated are filled in on each returned Service; every other
                // property keeps its default value.
                return services;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike GetServicesAsync, a null buttonId means no button filter, and filterInvisible
        /// applies whether or not a button is given. Each Service comes back with all its columns
        /// loaded.
        /// </summary>
        public async Task<List<Service>> GetActiveServicesAsync(
            Service.FetchStrategies strategy = Service.FetchStrategies.Full,
            int? buttonId = null,
            bool filterInvisible = false,
            CancellationToken cancellationToken = default)
        {
            await using var db = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            try
            {
                IQueryable<Service> servicesQuery = db.Services.AsQueryable();
                
                if (buttonId.HasValue)
                {
                    servicesQuery = servicesQuery.Where(x => x.ParentButtonId == buttonId.Value);
                }

                if (filterInvisible)
                {
                    // Filter out invisible services and services with group priority -2.
                    servicesQuery = servicesQuery
                        .Where(x => x.GroupPriority != -2)
                        .Where(x => x.Position.HasFlag(Position.Invisible) == false);
                }

                var services = await servicesQuery
                    .AsNoTracking()            
                    .ToListAsync(cancellationToken);

                return services;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets services by their IDs.
        /// </summary>
        /// <param name="serviceIds">Service Ids</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        public async Task<List<Service>> GetServicesByIdsAsync(int[] serviceIds , CancellationToken cancellationToken = default)
        {
            await using var db = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            try
            {
                // serviceIds.Contains is turned into a set membership test in the database. An
                // empty array returns an empty list, ids with no match are skipped, and a repeated
                // id still yields its row once. The result order is not tied to the order of
                // serviceIds.
                var services = await
                    db.Services.AsNoTracking()
                        .Where(p => serviceIds.Contains(p.Id)).ToListAsync(cancellationToken);

                return services;
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
