/*
 * Keeps the InTechnicalBrake flags on stored services in step with a supplied maintenance list,
 * and counts stored services. The flag update runs two bulk statements on one new context: it
 * clears every flagged row, then sets only the listed ids, so the flags end up matching the list.
 * Each method creates and disposes its own context, so calls share no state.
 */
using Galdelin.Kiosk.AuthorizeLocker;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public partial class ServicesRepository : BaseRepository, IServicesRepository, IDBServices
    {
        /// <summary>
        /// A null or empty list clears every flag. Duplicate ids collapse in the set, so ids 3, 3
        /// and 7 flag only rows 3 and 7. Ids with no matching row are ignored.
        /// </summary>
        public async Task UpdateServicesInTechnicalBrakeAsync(IEnumerable<Garvifen.BusinessObjects.Service.ServiceTechnicalBreak> servicesTechnicalBreak,
            CancellationToken token = default)
        {
            // Mark all services as InTechnicalBrake = false, then set true for those in the list
            var servIds = servicesTechnicalBreak?.Select(x => x.ServiceId).ToHashSet() ?? new HashSet<int>();
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Use ExecuteUpdateAsync for efficient bulk update
            await context.Services
                .Where(s => s.InTechnicalBrake == true)
                .ExecuteUpdateAsync(
                    s => s.SetProperty(x => x.InTechnicalBrake, false),
                    token);

            // Set InTechnicalBrake to true for those in the list
            if (servIds.Count > 0)
            {
                // ExecuteUpdateAsync writes straight to the database without loading entities. It
                // must come after the clearing step, or services dropped from the list would stay
                // flagged.
                await context.Services
                    .Where(s => servIds.Contains(s.Id))
                    .ExecuteUpdateAsync(
                        s => s.SetProperty(x => x.InTechnicalBrake, x => true),
                        token);
            }
        }


        public async Task<int> GetCountAsync(
            CancellationToken cancellationToken)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Counts every row, whether flagged or not.
            return await context.Services
                .AsNoTracking()
                .CountAsync(cancellationToken);
        }


        public class ButtonLevelResult
        {
            public int ButtonId { get; set; }
            public int Id { get; set; }        
        }
    }
}
