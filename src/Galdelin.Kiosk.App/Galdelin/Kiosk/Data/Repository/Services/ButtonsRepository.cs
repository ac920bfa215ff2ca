/*
 * Reads, replaces and deletes Button rows, and every method except Get opens its own context from
 * the factory. UpdateAsync saves the buttons' images through ContentRepository and strips their
 * navigations. It then breaks parent loops, deletes and re-inserts the buttons, and finally writes
 * name translations and the service links through the other two repositories. RemoveAsync deletes
 * directly in the database and prunes translations, while DeleteAsync uses the change tracker and
 * leaves translations alone.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using CacheManager;
using Galdelin.Kiosk.Data.BusinessObjects;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Garvifen.Common.BusinessObjects;
using System.Threading;

namespace Galdelin.Kiosk.Data.Repository.Services;

public class ButtonsRepository : BaseRepository, IButtonsRepository
{
    private readonly ContentRepository _contentRepository;
    private readonly ServicesXButtonsRepisitory _servicesXButtonsRepisitory;
    private readonly TranslationsRepository _translationsRepository;

    /// <summary>
    /// Together with CacheDurationUnit this gives the 24-hour setting passed to the DeepCacheable
    /// attribute on GetByIdAsync.
    /// </summary>
    private const int CacheDuration = 24;
    private const CacheUnit CacheDurationUnit = CacheUnit.Hours;

    public ButtonsRepository(IKioskDbContextFactory kioskDbContextFactory, ContentRepository contentRepository, ServicesXButtonsRepisitory servicesXButtonsRepisitory, TranslationsRepository translationsRepository) : base(
        kioskDbContextFactory)
    {
        _translationsRepository = translationsRepository;
        _contentRepository = contentRepository;
        _servicesXButtonsRepisitory = servicesXButtonsRepisitory;
    }

    public IQueryable<Button> Get()
    {
        return DbContext.Buttons.AsNoTracking();
    }

    /// <summary>
    /// The context is disposed once queryAction's task completes, so the delegate must materialize
    /// its result, for example with ToListAsync; returning a deferred query would fail when it is
    /// enumerated later.
    /// </summary>
    public async Task<TResult> GetAsync<TResult>(Func<IQueryable<Button>, CancellationToken, Task<TResult>> queryAction, CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token).ConfigureAwait(false);

        return await queryAction.Invoke(context.Buttons.AsNoTracking(), token).ConfigureAwait(false);
    }

    [DeepCacheable(CacheDuration, CacheDurationUnit)]
    public async Task<Button?> GetByIdAsync(int id, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        return await context.Buttons.Include(x => x.Services).AsNoTracking().FirstOrDefaultAsync(x => x.Id == id, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<List<Button>> GetAllAsync(CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        return await context.Buttons.AsNoTracking().ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Matching rows are loaded and removed through the change tracker, and ids with no row are
    /// ignored.
    /// </summary>
    public async Task DeleteAsync(List<int> ids, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        var buttons = await context.Buttons.Where(x => ids.Contains(x.Id)).ToListAsync(cancellationToken).ConfigureAwait(false);
        
        context.Buttons.RemoveRange(buttons);

        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<Button?> GetByServiceIdAsync(int serviceId, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        var button = await context.Services.Where(x => x.Id == serviceId).Select(x => x.Button)
            .Include(x => x.Services).AsNoTracking().FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        // A button is hidden when any of its services has GroupPriority -2 (a null priority counts
        // as 0) or a Position with the WebKiosk flag; for example, services at priorities 1 and -2
        // give null.
        return button == null ? null : button.Services.Any(x => x.GroupPriority.GetValueOrDefault() == -2 || x.Position.HasFlag(Position.WebKiosk)) ? null : button;
    }

    public async Task<List<Button>> GetByIdsAsync(int[] ids, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        return await context.Buttons.Where(x => ids.Contains(x.Id)).AsNoTracking().ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Rows with the same ids are deleted and the objects inserted again, so no field of the old
    /// rows survives unless it is set on the incoming object.
    /// </summary>
    public async Task UpdateAsync(List<Button> buttons, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        // This sequence is deferred and reads the image properties only when enumerated, so the
        // content save must run before the loop below sets them to null.
        var contents = buttons
            .SelectMany(x => new[] { x.Image, x.UnivarsalImage, x.HotImage, x.NormalImage, x.TopButtonImage })
            .Where(x => x != null);

        await _contentRepository.UpdateAsync(contents!, cancellationToken).ConfigureAwait(false);

        // Materialized now because the loop below clears ServicesXButtons.
        var btnXserv = buttons.SelectMany(x => x.ServicesXButtons).ToList();

        // Without this, AddRange would also mark the images and link rows as new entities in this
        // context; both are saved separately.
        foreach (var item in buttons)
        {
            item.Image = null;
            item.UnivarsalImage = null;
            item.HotImage = null;
            item.NormalImage = null;
            item.TopButtonImage = null;
            item.ServicesXButtons = null;
        }

        NormalizeParentIds(buttons);

        // ExecuteDeleteAsync runs at once, outside the change tracker, while the inserts wait for
        // SaveChanges; stored buttons whose ids are not listed stay untouched.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        await context.Buttons.Where(b => buttons.Select(x => x.Id).Contains(b.Id)).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        context.Buttons.AddRange(buttons);

        await context.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);

        await _translationsRepository.UpsertNameTranslationsAsync(buttons.Where(x => x.NameTranslations != null).SelectMany<Button, Translation>(x => x.NameTranslations), cancellationToken).ConfigureAwait(false);

        await _translationsRepository.DeleteUnusedNameTranslationsAsync(cancellationToken).ConfigureAwait(false);

        // The link rows captured earlier are saved only after their buttons exist.
        await _servicesXButtonsRepisitory.UpdateAsync(btnXserv, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Walks each button's parent chain within the batch and clears that button's parent when an id
    /// repeats. Example: button 1 has parent 2 and button 2 has parent 1; the walk from 1 meets 1
    /// again, so 1 loses its parent, and the walk from 2 then stops at 1, so 2 keeps parent 1. A
    /// button that only leads into a loop, like 4 with parent 1, also loses its parent if walked
    /// first.
    /// </summary>
    private static void NormalizeParentIds(List<Button> buttons)
    {
        var map = buttons.GroupBy(b => b.Id)
            .ToDictionary(g => g.Key, g => g.First());

        foreach (var button in buttons)
        {
            var visited = new HashSet<int>();
            var current = button;

            while (current.ParentButtonId.HasValue)
            {
                if (!visited.Add(current.Id))
                {
                    button.ParentButtonId = null;
                    break;
                }

                // A parent outside the batch ends the walk, so that link is kept.
                if (!map.TryGetValue(current.ParentButtonId.Value, out var parent))
                    break;

                current = parent;
            }
        }
    }

    /// <summary>
    /// A missing hash is reported as Guid.Empty, so every stored button appears once.
    /// </summary>
    public async Task<IList<ButtonHash>> GetButtonsHashesAsync(CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        return await context.Buttons.AsNoTracking().Select(b =>
            new ButtonHash
            {
                ButtonId = b.Id, Hash = b.Hash ?? Guid.Empty
            }).ToListAsync(cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// One database statement deletes the rows without loading them.
    /// </summary>
    public async Task RemoveAsync(List<int> buttonIds, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        await context.Buttons.Where(x => buttonIds.Contains(x.Id)).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        
        await _translationsRepository.DeleteUnusedNameTranslationsAsync(cancellationToken).ConfigureAwait(false);
    }
    
    public async Task RemoveAsync(int buttonId, CancellationToken cancellationToken)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        await context.Buttons.Where(x => x.Id == buttonId).ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        
        await _translationsRepository.DeleteUnusedNameTranslationsAsync(cancellationToken).ConfigureAwait(false);
    }
}
