/*
 * Keeps one traffic total per period in the KioskTraffics table, with TimeSent showing whether
 * that row has been sent. Writers replace a period's value and clear TimeSent. A sender takes the
 * oldest unsent row of an earlier period and then passes its Id to MarkTrafficAsSent. Cleanup
 * removes rows that are both sent and older than a cutoff. Every method opens its own context from
 * the factory and disposes it before returning, so no tracked state carries between calls.
 */
using Galdelin.Kiosk.Data.Model.Kiosks;
using Interfaces.DB;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;

namespace Galdelin.Kiosk.Data.Repository.Kiosks
{
    public class KioskTrafficRepository : BaseRepository, IDBTrafficManager
    {
        public KioskTrafficRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory) { }
        public void DeleteTraffic(long kioskTrafficId)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // ExecuteDelete runs one DELETE in the database without loading rows; an Id that
            // matches nothing deletes zero rows and raises no error.
            context.KioskTraffics.Where(x => x.Id == kioskTrafficId).ExecuteDelete();
        }
        public async Task DeleteTrafficAsync(long kioskTrafficId, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            await context.KioskTraffics.Where(x => x.Id == kioskTrafficId).ExecuteDeleteAsync(token);
        }
        public void DeleteTraffic(DateTime dateTime)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // Both conditions must hold, so rows older than the cutoff that still have a null
            // TimeSent are kept for sending.
            context.KioskTraffics.Where(x => x.Period < dateTime && x.TimeSent != null).ExecuteDelete();
        }
        public async Task DeleteTrafficAsync(DateTime dateTime, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            await context.KioskTraffics.Where(x => x.Period < dateTime && x.TimeSent != null).ExecuteDeleteAsync(token);
        }
        public long GetTrafficByPeriod(DateTime period)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // When no row has exactly this Period, FirstOrDefault yields the default long, so a
            // missing period and a stored zero both come back as 0.
            var result = context.KioskTraffics.Where(x => x.Period == period).Select(x => x.Value).FirstOrDefault();

            return result;
        }
        public async Task<long> GetTrafficByPeriodAsync(DateTime period, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            var result =  await context.KioskTraffics.AsNoTracking().Where(x => x.Period == period).Select(x => x.Value).FirstOrDefaultAsync(token);

            return result;
        }
        public KioskTraffic GetTrafficToSend(DateTime period)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // The strict less-than leaves out the given period, and ordering is by Id, not Period.
            // With cutoff 10:00 and unsent rows Id 5 at 08:00, Id 3 at 09:00 and Id 7 at 10:00,
            // the 09:00 row is returned. Null means nothing is waiting.
            var result = context.KioskTraffics.AsNoTracking().Where(x => x.Period < period && x.TimeSent == null).OrderBy(x => x.Id).FirstOrDefault();

            return result;
        }
        public async Task<KioskTraffic> GetTrafficToSendAsync(DateTime period, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            var result = await context.KioskTraffics.AsNoTracking().Where(x => x.Period < period && x.TimeSent == null).OrderBy(x => x.Id).FirstOrDefaultAsync(token);

            return result;
        }
        public void MarkTrafficAsSent(long kioskTrafficId)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // This only stamps the row and is not linked to GetTrafficToSend. The caller must call
            // it after sending, or the same row comes back again.
            context.KioskTraffics.Where(x => x.Id == kioskTrafficId).ExecuteUpdate(s => s.SetProperty(x => x.TimeSent, DateTime.UtcNow));
        }
        public async Task MarkTrafficAsSentAsync(long kioskTrafficId, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            await context.KioskTraffics.Where(x => x.Id == kioskTrafficId).ExecuteUpdateAsync(s => s.SetProperty(x => x.TimeSent, DateTime.UtcNow), token);
        }
        public void UpdateTrafficByPeriod(DateTime period, long value)
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            // Replaces the stored total rather than adding to it. Clearing TimeSent puts an
            // already-sent period back in the queue, and every row with this exact Period is
            // changed.
            var updated = context.KioskTraffics
                .Where(t => t.Period == period)
                .ExecuteUpdate(setters => setters
                    .SetProperty(t => t.Value, value)
                    .SetProperty(t => t.TimeSent, (DateTime?)null)); // nuočavamo ga za slanje

            // A zero count means no row exists for the period, so a new one is inserted with
            // TimeSent left unset.
            if (updated == 0)
            {
                var model = new KioskTraffic()
                {
                    Period = period,
                    Value = value
                };
                context.KioskTraffics.Add(model);
                context.SaveChanges();
            }
        }
        public async Task UpdateTrafficByPeriodAsync(DateTime period, long value, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            var updated = await context.KioskTraffics
                .Where(t => t.Period == period)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(t => t.Value, value)
                    .SetProperty(t => t.TimeSent, (DateTime?)null), token); // nuočavamo ga za slanje

            if (updated == 0)
            {
                var model = new KioskTraffic()
                {
                    Period = period,
                    Value = value
                };
                context.KioskTraffics.Add(model);
                await context.SaveChangesAsync(token);
            }
        }
        public async Task DeleteTrafficWithSendDateBeforeAsync(DateTime dateTime, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Same filter as DeleteTrafficAsync(DateTime): the cutoff is compared with Period, and
            // TimeSent only has to be non-null.
            await context.KioskTraffics.Where(x => x.Period < dateTime && x.TimeSent != null).ExecuteDeleteAsync(cancellationToken);
        }
    }
}
