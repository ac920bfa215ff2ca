/*
 * Reads, saves and prunes Content rows, the images that services and buttons point to through
 * ImageId. Each method opens its own context from the factory. ButtonsRepository calls UpdateAsync
 * with button images before saving the buttons. DeleteDefaultAsync later removes content that no
 * service or button references.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using System.Threading;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public class ContentRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
    {
        public async Task<List<Content>> GetAllAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            return await context.Content.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<Content?> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            return await context.Content.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Both reference sets are loaded before the content, and a row is deleted only if neither
        /// set holds its id. For example, content 5 used only by a button is kept, while content 6
        /// used by nothing is removed. With no references at all, every content row is deleted.
        /// </summary>
        public async Task DeleteDefaultAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            // Get all content IDs currently referenced by Services
            var servicesContentIds = (await context.Services
                .Where(x => x.ImageId != null)
                .Select(x => x.ImageId!.Value)
                .ToListAsync(cancellationToken).ConfigureAwait(false))
                .ToHashSet();

            // Get all content IDs currently referenced by Buttons
            var buttonsContentIds = (await context.Buttons
                .Where(x => x.ImageId != null)
                .Select(x => x.ImageId!.Value)
                .ToListAsync(cancellationToken).ConfigureAwait(false))
                .ToHashSet();

            // Get all content
            var allContent = await context.Content.ToListAsync(cancellationToken).ConfigureAwait(false);

            // Find content that's no longer referenced by both Services and Buttons
            var contentToDelete = allContent
                .Where(c => !servicesContentIds.Contains(c.Id) && !buttonsContentIds.Contains(c.Id))
                .ToList()!;
            // The rows came from this context's tracking query, so Remove marks them deleted
            // without another lookup.
            foreach (var content in contentToDelete)
            {
                context.Content.Remove(content!);
            }

            await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// An empty id array gives an empty list.
        /// </summary>
        public async Task<List<Content>> GetByIdsAsync(int[] ids, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            return await context.Content.Where(x => ids.Contains(x.Id)).AsNoTracking().ToListAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Wraps the single item in a collection so both overloads share one save path.
        /// </summary>
        public Task UpdateAsync(Content content, CancellationToken cancellationToken)
        {
            return UpdateAsync([content], cancellationToken);
        }

        /// <summary>
        /// The contents are matched on Id by AddOrUpdateAsync and written in one SaveChanges.
        /// </summary>
        public async Task UpdateAsync(IEnumerable<Content> contents, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

            await context.AddOrUpdateAsync(contents, o => o.Id, cancellationToken).ConfigureAwait(false);

            await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
