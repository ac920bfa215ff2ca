/*
 * Purges ratings rated before the given time that have already been sent. Unsent ratings stay
 * however old they are, and the delete runs as one bulk statement without loading rows.
 */
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Others
{
    public class RatingRepository : BaseRepository
    {
        public RatingRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {
        }

        public async Task DeleteSentForPeriodAsync(DateTime dateTime, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            await context.Ratings.Where(x => x.RatedIn < dateTime && x.TimeSent != null)
                .ExecuteDeleteAsync(cancellationToken);
        }
    }
}
