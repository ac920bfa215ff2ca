/*
 * Records a partial cash collection against the last opened cassette and links that cassette's
 * bills to it. ToCarryOutPartialEncashment gets the cassette id from the cassettes repository,
 * inserts and saves the collection row, then hands the generated id and its own context to
 * AttachBillsToPartialEncashmentAsync.
 */
using Galdelin.Kiosk.Data.Model.Encashments;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Data.Repository.Payments;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.PartialEncashments
{
    public class PartialEncashmentsRepository : BaseRepository
    {
        private readonly CassettesRepository _cassettesRepository;

        public PartialEncashmentsRepository(IKioskDbContextFactory kioskDbContextFactory, CassettesRepository cassettesRepository) : base(kioskDbContextFactory)
        {
            _cassettesRepository = cassettesRepository;
        }

        public async Task ToCarryOutPartialEncashment(int userId, DateTime dateTime,
            CancellationToken token = default)
        {
            var cassId = await _cassettesRepository.GetLastOpenIdAsync(token);

            using var context = KioskDbContextFactory.CreateDbContext();
            var partialEncash = new PartialEncashment
            {
                CassId = cassId,
                TimeRemoved = dateTime,
                RemovedBy = userId
            };
            context.PartialEncashments.Add(partialEncash);

            // The save has to come first, because the generated Id is only set after the insert
            // and the bills are stamped with that value.
            await context.SaveChangesAsync(token);
            await AttachBillsToPartialEncashmentAsync(cassId, partialEncash.Id, dateTime, context, token);
        }

        public async Task AttachBillsToPartialEncashmentAsync(
            long cassetteId,
            long partialEncashmentId,
            DateTime encashmentTime,
            KioskDbContext? dbContext = null,
            CancellationToken token = default)
        {
            // A context given by the caller is reused; otherwise a new one is created.
            using var context = dbContext ?? KioskDbContextFactory.CreateDbContext();

            // This is one bulk update that does not load the bills. Every bill of the cassette
            // not yet linked to a collection (PartialEncashmentId 0) gets this time and collection id.
            await context.Bills
                .Where(x => x.CassetteId == cassetteId && x.PartialEncashmentId == 0)
                .ExecuteUpdateAsync(setters =>
                    setters
                        .SetProperty(e => e.EncashmentTime, encashmentTime)
                        .SetProperty(e => e.PartialEncashmentId, partialEncashmentId),
                    token);
        }
    }
}
