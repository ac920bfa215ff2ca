/*
 * Tracks terminal lock records through three stages. Add opens a lock with only OpenDate set.
 * MarkAsClosedAsync or CloseAllAsync then fill CloseDate. GetReadyToSendAsync lists locks that are
 * closed but not yet sent, and MarkAsSentAsync stamps their SendDate. Each method opens and
 * disposes its own context, so the calls share no tracked state.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Payments;

public class KioskLocksRepository(IKioskDbContextFactory kioskDbContextFactory) : BaseRepository(kioskDbContextFactory)
{
    public void Add(long kioskLockId, int serviceId)
    {
        using KioskDbContext context = KioskDbContextFactory.CreateDbContext();

        // The caller supplies the id; CloseDate and SendDate stay unset, and that is what marks
        // the lock as open.
        var kioskLock = new KioskLock
        {
            Id = kioskLockId,
            OpenDate = DateTime.Now,
            ServiceId = serviceId,
            Value = string.Empty
        };

        context.KioskLocks.Add(kioskLock);

        context.SaveChanges();
    }

    public async Task<int> CloseAllAsync(CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Every lock that is still open is loaded and stamped with the local time; the return
        // value is how many were open, which is zero when none were.
        List<KioskLock> kioskLocks = await context.KioskLocks
            .Where(x => x.CloseDate == null)
            .ToListAsync(cancellationToken);

        foreach (KioskLock kioskLock in kioskLocks)
        {
            kioskLock.CloseDate = DateTime.Now;
        }

        context.SaveChanges();

        return kioskLocks.Count;
    }

    public async Task<List<KioskLock>> GetReadyToSendAsync(CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Closed but unsent locks are read without tracking, so edits to the returned objects are
        // not saved by this context.
        return await context.KioskLocks
            .AsNoTracking()
            .Where(x => x.CloseDate != null && x.SendDate == null)
            .ToListAsync(cancellationToken);
    }

    public async Task MarkAsClosedAsync(long kioskLockId, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        KioskLock kioskLock = await context.KioskLocks.FirstOrDefaultAsync(x => x.Id == kioskLockId, cancellationToken);

        // An unknown id changes nothing; SaveChanges still runs and writes no rows.
        if (kioskLock != null)
        {
            kioskLock.CloseDate = DateTime.Now;
        }

        context.SaveChanges();
    }

    public async Task MarkAsSentAsync(long[] kioskLockIds, CancellationToken cancellationToken)
    {
        await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

        // Ids with no matching row are ignored, and SendDate is set whether or not the lock was
        // closed.
        List<KioskLock> kioskLocks = await context.KioskLocks
            .Where(x => kioskLockIds.Contains(x.Id))
            .ToListAsync(cancellationToken);

        foreach (KioskLock kioskLock in kioskLocks)
        {
            kioskLock.SendDate = DateTime.Now;
        }

        context.SaveChanges();
    }
}
