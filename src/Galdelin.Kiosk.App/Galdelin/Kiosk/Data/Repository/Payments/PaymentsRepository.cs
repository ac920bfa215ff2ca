/*
 * Keeps the kiosk's payment records in the database. Each method opens its own short-lived context
 * from the factory, runs one query or bulk update, and disposes the context, so no entity tracking
 * carries over between calls. A payment is created by Open, then changed by UpdateAsync and
 * AddBillAsync, and finished by CloseAsync, which only touches rows whose CloseDate is still null.
 * Closed, unsent payments are picked by GetReadyToSendAsync and flagged by MarkAsSentAsync, and
 * notifications follow the same pick-and-mark cycle. CassettesRepository supplies cassette ids,
 * and the bulk methods repair unclosed payments, missing cassette links and timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Data.Repository.Payments
{
    public class PaymentsRepository : BaseRepository
    {
        private readonly ILogger<PaymentsRepository> _logger;
        private readonly CassettesRepository _cassettesRepository;
        /// <summary>
        /// Open treats a CassetteId equal to this value the same as a missing one and replaces it
        /// with the last cassette id.
        /// </summary>
        private const int NullCassetteId = 0;

        public PaymentsRepository(IKioskDbContextFactory kioskDbContextFactory,
            CassettesRepository cassettesRepository,
            ILogger<PaymentsRepository> logger) : base(kioskDbContextFactory)
        {
            _cassettesRepository = cassettesRepository;
            _logger = logger;
        }

        public async Task<Payment> GetLastAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Returns the payment with the greatest CloseDate, or null when the table is empty.
            return await context.Payments.AsNoTracking().OrderByDescending(x => x.CloseDate)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<Payment> GetByIdAsync(long payId, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Payments.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == payId, cancellationToken);
        }
        
        public async Task<Payment> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken)
        {
            // A null or empty id returns null without opening a context or running a query.
            if (string.IsNullOrEmpty(externalId))
            {
                return null;
            }
            
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            return await context.Payments.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ExternalId == externalId, cancellationToken);
        }

        public async Task<Payment> GetReadyToSendAsync(long? payId, List<long> skipIds, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Bills, cassette and params are loaded eagerly because the caller gets detached
            // entities, and ids in skipIds are always excluded, so repeated calls can move past
            // payments the caller chose to skip.
            var dbSet = context.Payments
                .Include(x => x.Bills)
                .Include(x => x.Cassette)
                .Include(x => x.Params)
                .Where(x => !skipIds.Contains(x.Id))
                .AsNoTracking();
            // With a payId, that payment is returned whatever its close and send state, unless it
            // is in skipIds. Without one, the first closed payment with no SendDate is taken; for
            // example, payId null and skipIds [5] returns a closed, unsent payment other than 5.
            dbSet = payId.HasValue ? dbSet.Where(x => x.Id == payId) : dbSet.Where(x => x.CloseDate != null && x.SendDate == null);
            return await dbSet.FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<string> GetCheckAsync(long payId, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // The receipt is stored as a PaymentParam named PaymentCheck, and null is returned
            // when the payment has no such param.
            var payParam = await context.PaymentParams.AsNoTracking()
                .FirstOrDefaultAsync(x => x.PaymentId == payId && x.Name == "PaymentCheck", cancellationToken);

            return payParam?.Value;
        }

        public void Open(Payment payment)
        {
            using var context = KioskDbContextFactory.CreateDbContext();
            // The pattern matches both null and 0, so a payment opened without a cassette is
            // linked to the last cassette id before the insert; the caller's entity itself is
            // modified.
            if (payment.CassetteId is null or NullCassetteId)
                payment.CassetteId = _cassettesRepository.GetLastId();

            context.Payments.Add(payment);
            context.SaveChanges();
        }
        
        public void InserveldeNixParamAsync(long payId, string paramName, string paramValue)
        {
            using var context = KioskDbContextFactory.CreateDbContext();
            // Each call adds a new row and nothing checks for an existing param with the same
            // name.
            var param = new PaymentParam { PaymentId = payId, Name = paramName, Value = paramValue };
            context.PaymentParams.Add(param);
            context.SaveChanges();
        }

        public async Task CloseAsync(long payId, DateTime closeDate, PaymentStatus? status, string payDesc, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Runs as a single UPDATE on the server without loading the entity; the CloseDate ==
            // null filter makes a second close affect no rows, so the first close date and
            // description are kept.
            await context.Payments
                .Where(x => x.Id == payId && x.CloseDate == null)
                .ExecuteUpdateAsync(setters =>
                {
                    // A null status leaves the stored status unchanged, while the description and
                    // close date are always written.
                    if (status != null)
                    {
                        setters.SetProperty(p => p.Status, status);
                    }

                    setters.SetProperty(p => p.Description, payDesc)
                        .SetProperty(p => p.CloseDate, closeDate);
                }, cancellationToken);
        }

        public async Task UpdateAsync(long payId, PaymentStatus? status, decimal cashAmount, decimal payAmount, decimal commissionAmount, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Uses the same guard as CloseAsync: amounts change only while the payment is open,
            // and the call affects no rows once the payment is closed or when the id does not
            // exist.
            await context.Payments
                .Where(x => x.Id == payId && x.CloseDate == null)
                .ExecuteUpdateAsync(setters =>
                {
                    if (status != null)
                    {
                        setters.SetProperty(p => p.Status, status);
                    }

                    setters.SetProperty(p => p.CashAmount, cashAmount);
                    setters.SetProperty(p => p.PayAmount, payAmount);
                    setters.SetProperty(p => p.CommAmount, commissionAmount);
                }, cancellationToken);
        }

        public async Task<int> GetNotSentCountAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Payments closed less than a minute ago are left out, measured on the local clock;
            // for example, one closed at 12:00:30 is counted from 12:01:30 on.
            return await context.Payments.AsNoTracking()
                .CountAsync(x => x.SendDate == null && x.CloseDate != null && x.CloseDate <= DateTime.Now.AddMinutes(-1), cancellationToken);
        }

        public async Task MarkAsSentAsync(long payId, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // There is no state filter, so marking a payment that is open or already sent
            // overwrites SendDate with the current local time.
            await context.Payments
                .Where(x => x.Id == payId)
                .ExecuteUpdateAsync(setters => setters.SetProperty(p => p.SendDate, DateTime.Now),
                    cancellationToken);
        }

        public async Task<int> CloseAllAsync(DateTime? olderThen, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Returns how many rows were closed. With olderThen null every open payment is closed;
            // otherwise only those opened at or before it are closed. Each gets the current local
            // time as its CloseDate.
            return await context.Payments
                .Where(x => x.CloseDate == null)
                .Where(x => !olderThen.HasValue || x.OpenDate <= olderThen)
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(p => p.CloseDate, DateTime.Now),
                    cancellationToken);
        }

        public async Task<int> BindAllNullCassetteToLastCassetteAsync(long cassId, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Every payment with a null CassetteId gets cassId, and the number of changed rows is
            // returned. Payments whose CassetteId is 0 are not matched here.
            return await context.Payments
                .Where(x => x.CassetteId == null)
                .ExecuteUpdateAsync(
                    setters => setters.SetProperty(p => p.CassetteId, cassId),
                    cancellationToken);
        }

        public async Task AddBillAsync(long payId, 
            long? parentPayId, 
            decimal denomination,
            decimal cashAmount, 
            decimal payAmount, 
            decimal commAmount,
            BillType billType, 
            CancellationToken cancellationToken, 
            int? unsuccessfulTries = default, 
            bool fake = false)
        {
            _logger.LogInformation("Добавляем купюру в БД (payid={0}, denom={1}", payId, denomination);
            
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Loads the payment tracked, with its bills, so the new amounts and the new bill are
            // saved together by the one SaveChangesAsync below.
            var payment = await context.Payments.Include(x => x.Bills).FirstOrDefaultAsync(x => x.Id == payId, cancellationToken);
            // The bill is linked to the last open cassette at the time of insertion, which can
            // differ from the payment's own CassetteId.
            var cassId = await _cassettesRepository.GetLastOpenIdAsync(cancellationToken);

            // When no payment has this id nothing is changed, the save writes nothing, and both
            // log lines are still written.
            if (payment != null)
            {
                // A parent equal to the payment itself is stored as null; for example, payId 7
                // with parentPayId 7 gives null, and 7 with 3 gives 3. Unlike UpdateAsync, the
                // amounts here are overwritten even when the payment is already closed.
                payment.ParenveldeNixId = payId == parentPayId ? null : parentPayId;
                payment.CashAmount = cashAmount;
                payment.PayAmount = payAmount;
                payment.CommAmount = commAmount;
                payment.Bills.Add(new Bill
                {
                    CassetteId = cassId,
                    Denomination = denomination,
                    UnsuccessfulTries = unsuccessfulTries,
                    Fake = fake,
                    Type = billType
                });
            }

            await context.SaveChangesAsync(cancellationToken);
            
            _logger.LogInformation("Купюра в БД добавлена (payid={0}, denom={1}", payId, denomination);
        }

        public void CreatePaymentNotificationAsync(PaymentNotification notification)
        {
            using var context = KioskDbContextFactory.CreateDbContext();
            context.PaymentNotifications.Add(notification);
            context.SaveChanges();
        }

        public async Task<PaymentNotification> GetNotificationReadyToSendAsync(List<long> skipIds, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Skips by PayId rather than the notification's own key, so listing a payment id skips
            // all of that payment's notifications. No ordering is applied before taking the first
            // match.
            return await context.PaymentNotifications.AsNoTracking()
                .Where(x => !skipIds.Contains(x.PayId) && x.SendDate == null)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task MarkPaymentNotificationAsSentAsync(long payId, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Marks every notification of the payment as sent in one update, including ones
            // already marked.
            await context.PaymentNotifications
                .Where(x => x.PayId == payId)
                .ExecuteUpdateAsync(setters => setters.SetProperty(n => n.SendDate, DateTime.Now),
                    cancellationToken);
        }

        public async Task<int> GetNotSendPaymentNotificationCountAsync(CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            return await context.PaymentNotifications.AsNoTracking()
                .CountAsync(x => x.SendDate == null, cancellationToken);
        }

        public async Task<List<Payment>> GetChildPaymentsAsync(long parentPayId, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Returns the child payments with the most recently closed first; the list is empty
            // when there are none.
            return await context.Payments.Where(x => x.ParenveldeNixId == parentPayId)
                .OrderByDescending(x => x.CloseDate)
                .ToListAsync(cancellationToken);
        }
        
        public async Task ChangePaymentTime(long payId, DateTime openTime, DateTime closeTime, CancellationToken cancellationToken = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Overwrites both timestamps with no state filter, so an open payment becomes closed
            // at closeTime.
            await context.Payments.Where(x => x.Id == payId).ExecuteUpdateAsync(setters =>
                    setters.SetProperty(p => p.OpenDate, openTime)
                        .SetProperty(p => p.CloseDate, closeTime),
                cancellationToken);
        }

        public async Task<List<Payment>> GeveldeNixsWithBrokenOpenTime(bool trackChanges = false, CancellationToken cancellationToken = default)
        {
            // When trackChanges is true, the base DbContext is used so the returned entities stay
            // attached to it; otherwise a fresh context is created.
            await using var context = trackChanges ? base.DbContext : await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            var now = DateTime.Now;
            // Selects payments whose open or close time is at or after the current local time and
            // that have a PaymentCheck param and no SendDate; Params are included so callers can
            // read the receipt without another query.
            var query = context.Payments.Include(p => p.Params).Where(p => (p.OpenDate >= now || p.CloseDate >= now) && p.Params.Any(pp => pp.Name == "PaymentCheck" && p.SendDate == null));

            if (!trackChanges)
            {
                query = query.AsNoTracking();
            }

            var result = await query.OrderByDescending(p => p.CloseDate).ToListAsync(cancellationToken);
            return result;
        }
    }
}
