/*
 * Reads and rewrites advertising campaigns in the kiosk database, opening a fresh context from the
 * injected factory for every call, so no state is shared between calls. GetActiveAdsAsync loads
 * campaigns that are still showable, together with their media and service links, and maps them to
 * business objects. UpdateAdsAsync replaces campaigns by id inside one transaction: it deletes
 * child rows before their campaigns, then inserts the active incoming campaigns again.
 * DecrementDisplayAmountOfAdAsync lowers a campaign's remaining showings directly in the database,
 * which is what eventually removes it from the active list.
 */
using Galdelin.Kiosk.Data.Model.Ad;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Media;

namespace Galdelin.Kiosk.Data.Repository.Ad;

public class AdsRepository : BaseRepository, IDbAdManager
{
    public AdsRepository(IKioskDbContextFactory kioskDbContextFactory)
        : base(kioskDbContextFactory)
    {
    }

    /// <summary>
    /// Only DateTo and the showing count limit the result; DateFrom is passed on to the caller
    /// without being checked here.
    /// </summary>
    public async Task<List<TerminalAd>> GetActiveAdsAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        // Local clock time, compared as is with the stored DateTo values.
        var now = DateTime.Now;

        var ads = await context.Advertisements
            .AsNoTracking()
            .Include(x => x.Data)
            .Include(x => x.Services)
            .Where(x => x.IsActive && x.DateTo > now && x.NumberOfShowing > 0)
            .ToListAsync(token);

        // Mapping runs in memory after the rows are loaded, so the enum casts and media grouping
        // are not translated to SQL.
        return ads.Select(ToTerminalAd).ToList();
    }

    public async Task UpdateAdsAsync(IList<TerminalAd> ads, 
        IReadOnlyCollection<int>? removedAdIds = null,
        bool deactivateCurrent = false,
        CancellationToken token = default)
    {
        ads ??= [];
        removedAdIds ??= [];

        // With nothing to replace or remove, no context is opened and deactivateCurrent is ignored
        // as well.
        if (ads.Count == 0 && removedAdIds.Count == 0)
        {
            return;
        }

        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        // The bulk update and deletes run at once, outside change tracking; the transaction makes
        // them commit or roll back together with the inserts.
        await using var transaction = await context.Database.BeginTransactionAsync(token);

        if (deactivateCurrent)
        {
            // Marks every stored campaign inactive, including ones about to be replaced; those
            // absent from the new list stay in the table but drop out of GetActiveAdsAsync.
            await context.Advertisements.ExecuteUpdateAsync(
                s => s.SetProperty(x => x.IsActive, false),
                token);
        }

        // Example: incoming ids 1, 2, 2 and removed ids 2, 3 give 1, 2, 3 as the ids to clear.
        var adIds = ads.Select(x => x.AdId).Concat(removedAdIds).Distinct().ToList();

        // Services and data rows are deleted before the campaigns, so none is left pointing at a
        // deleted campaign.
        await context.AdvertisementServices.Where(x => adIds.Contains(x.AdId))
            .ExecuteDeleteAsync(token);
        await context.AdvertisementData.Where(x => adIds.Contains(x.AdId))
            .ExecuteDeleteAsync(token);
        await context.Advertisements.Where(x => adIds.Contains(x.AdId))
            .ExecuteDeleteAsync(token);

        // Inactive incoming campaigns are only deleted, never reinserted. Filtering comes before
        // grouping, so for id 5 sent as active A then inactive B, A is inserted.
        var entities = ads.Where(x => x.IsActive)
            .GroupBy(x => x.AdId)
            .Select(g => g.Last())
            .Select(ToEntity)
            .ToList();

        // Adding the campaigns also tracks their Services and Data lists, so one save inserts rows
        // into all three tables.
        await context.Advertisements.AddRangeAsync(entities, token);
        await context.SaveChangesAsync(token);
        await transaction.CommitAsync(token);
    }

    /// <summary>
    /// No lower bound is enforced: repeated calls keep subtracting past zero, and an unknown id
    /// updates nothing.
    /// </summary>
    public async Task DecrementDisplayAmountOfAdAsync(int adId, CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        await context.Advertisements
            .Where(x => x.AdId == adId)
            .ExecuteUpdateAsync(
                s => s.SetProperty(x => x.NumberOfShowing, x => x.NumberOfShowing - 1),
                token);
    }

    /// <summary>
    /// Stored integers are cast back to the enums, and the flat media columns are regrouped into
    /// Image.
    /// </summary>
    private static TerminalAd ToTerminalAd(Advertisement ad) => new()
    {
        AdId = ad.AdId,
        DateFrom = ad.DateFrom,
        DateTo = ad.DateTo,
        NumberOfShowing = ad.NumberOfShowing,
        IsActive = ad.IsActive,
        Tags = ad.Tags,
        Services = ad.Services.Select(s => s.ServiceId).ToList(),
        Data = ad.Data.Select(d => new AdData
        {
            AdDataId = d.AdDataId,
            AdId = d.AdId,
            AdPlace = (AdPlace)d.AdPlace,
            AdActionType = (AdActionType)d.AdActionType,
            AdActionParams = d.AdActionParams,
            AdTime = d.AdTime,
            Image = new TerminalMultimedia
            {
                MultimediaId = d.MultimediaId,
                MultimediaTypeId = d.MultimediaTypeId,
                MultimediaCatalog = d.MultimediaCatalog,
                MultimediaName = d.MultimediaName,
                MultimediaMd5 = d.MultimediaMd5
            }
        }).ToList()
    };

    /// <summary>
    /// Null lists count as empty, duplicate service ids are dropped, and data entries without Image
    /// are skipped. For a repeated AdDataId the last entry wins. Every child row takes the parent's
    /// AdId.
    /// </summary>
    private static Advertisement ToEntity(TerminalAd ad) => new()
    {
        AdId = ad.AdId,
        DateFrom = ad.DateFrom,
        DateTo = ad.DateTo,
        NumberOfShowing = ad.NumberOfShowing,
        IsActive = ad.IsActive,
        Tags = ad.Tags,
        Services = (ad.Services ?? []).Distinct().Select(serviceId => new AdvertisementService
        {
            AdId = ad.AdId,
            ServiceId = serviceId
        }).ToList(),
        Data = (ad.Data ?? [])
            .Where(d => d?.Image is not null)
            .GroupBy(d => d.AdDataId)
            .Select(g => g.Last())
            .Select(d => new AdvertisementData
            {
                AdDataId = d.AdDataId,
                AdId = ad.AdId,
                AdPlace = (int)d.AdPlace,
                AdActionType = (int)d.AdActionType,
                AdActionParams = d.AdActionParams,
                AdTime = d.AdTime,
                MultimediaId = (int)d.Image!.MultimediaId,
                MultimediaTypeId = (int)d.Image.MultimediaTypeId,
                MultimediaCatalog = d.Image.MultimediaCatalog,
                MultimediaName = d.Image.MultimediaName,
                MultimediaMd5 = d.Image.MultimediaMd5
            }).ToList()
    };
}
