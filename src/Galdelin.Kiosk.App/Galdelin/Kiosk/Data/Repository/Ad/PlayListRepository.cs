/*
 * Keeps the media playlist table in step with the terminal, with matching sync and async methods
 * that each open their own context. Updates replace the whole table, and reads return rows in
 * SortOrder order.
 */
using Galdelin.Kiosk.Data.Model.Ad;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Ad;

public class PlayListRepository : BaseRepository
{
    public PlayListRepository(IKioskDbContextFactory kioskDbContextFactory)
        : base(kioskDbContextFactory)
    {
    }

    public int GetPlayListFilesCount()
    {
        using var context = KioskDbContextFactory.CreateDbContext();

        return context.Playlist.Count();
    }

    public async Task<int> GetPlayListFilesCountAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        return await context.Playlist.CountAsync(token);
    }

    /// <summary>
    /// A null list leaves the table untouched, but an empty list clears it. The delete and the
    /// insert share one transaction, so if saving fails the old rows are kept.
    /// </summary>
    public void UpdatePlayList(List<Playlist>? playList)
    {
        if (playList is null)
        {
            return;
        }

        using var context = KioskDbContextFactory.CreateDbContext();
        using var transaction = context.Database.BeginTransaction();
        context.Playlist.ExecuteDelete();
        context.Playlist.AddRange(playList);
        context.SaveChanges();
        transaction.Commit();
    }

    /// <summary>
    /// Follows the same null, empty and failure rules as UpdatePlayList.
    /// </summary>
    public async Task UpdatePlayListAsync(List<Playlist>? playList, CancellationToken token = default)
    {
        if (playList is null)
        {
            return;
        }

        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
        await using var transaction = await context.Database.BeginTransactionAsync(token);
        await context.Playlist.ExecuteDeleteAsync(token);
        await context.Playlist.AddRangeAsync(playList, token);
        await context.SaveChangesAsync(token);
        await transaction.CommitAsync(token);
    }

    /// <summary>
    /// A null SortOrder maps to long.MaxValue, which puts those rows last; rows with equal keys
    /// have no fixed order.
    /// </summary>
    public List<Playlist> GetPlayListFiles()
    {
        using var context = KioskDbContextFactory.CreateDbContext();

        return context.Playlist
            .AsNoTracking()
            .OrderBy(p => p.SortOrder ?? long.MaxValue)
            .ToList();
    }

    public async Task<List<Playlist>> GetPlayListFilesAsync(CancellationToken token = default)
    {
        await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

        return await context.Playlist
            .AsNoTracking()
            .OrderBy(p => p.SortOrder ?? long.MaxValue)
            .ToListAsync(token);
    }
}
