/*
 * Manages payout rows, opening a short-lived context for each call. CloseAllAsync stamps open
 * payouts as closed. GetReadyToSendAsync picks either one closed but unsent payout or a given one,
 * along with its bills and cassette. MarkAsSentAsync stamps a payout as sent. Until a payout is
 * marked sent or listed in skipIds, the lookup keeps returning it.
 */
using Galdelin.Kiosk.Data.Model.Payouts;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Base;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Payouts
{
    public class PayoutsRepository : BaseRepository
    {
        public PayoutsRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {

        }
        public async Task<int> CloseAllAsync(DateTime? olderThen, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Runs as one SQL UPDATE without loading entities. A null olderThen closes every open
            // payout; otherwise only those opened at or before it are closed. For example, with
            // payouts opened at 09:00 and 11:00 and olderThen at 10:00, only the first is closed
            // and the result is 1.
            var result = await context.Payouts
                    .Where(x => x.TimeClosed == null)
                    .Where(x => olderThen == null || x.TimeOpened <= olderThen)
                        .ExecuteUpdateAsync(setters => setters
                            .SetProperty(p => p.TimeClosed, DateTime.Now), cancellationToken);

            return result;
        }

        public async Task<Payout?> GetReadyToSendAsync(long? payoutId, List<long> skipIds, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            var query = context.Payouts
                            .Include(x => x.PayoutBills)
                            .Include(x => x.Cassette)
                            .Where(x => !skipIds.Contains(x.Id))
                            .AsNoTracking();

            // With an explicit id, the closed and unsent filter is not applied, so that payout is
            // returned whatever its state, unless its id is in skipIds.
            if (payoutId != null)
            {
                query = query.Where(x => x.Id == payoutId);
            }
            else
            {
                query = query.Where(x => x.TimeClosed != null && x.TimeSent == null);
            }

            return await query.FirstOrDefaultAsync(cancellationToken);
        }

        public async Task MarkAsSentAsync(long payoutId, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // An id with no row changes nothing and raises no error, and the affected count is not
            // returned.
            var result = await context.Payouts
                .Where(x => x.Id == payoutId)
                        .ExecuteUpdateAsync(setters => setters
                            .SetProperty(p => p.TimeSent, DateTime.Now), cancellationToken);
        }
    }
}
