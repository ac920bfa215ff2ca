/*
 * Keeps cassette records in the kiosk database. Each method opens its own short-lived context from
 * the injected factory and disposes it before returning, so no state is shared between calls. A
 * cassette's life runs from Open to CloseAsync. The send stamps (OpenSendDate, CloseSendDate, and
 * TimeRemovedSent on partial encashments) record what has been reported: the ready-to-send queries
 * select rows whose stamps are still null, and the Mark methods set those stamps afterwards. Bill
 * counts come back as one summary Bill per denomination, drawn from the newest partial encashment
 * if the cassette has one, otherwise from all of its bills not yet paid out or collected.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Payments
{
    /// <summary>
    /// Holds no state beyond the factory it hands to BaseRepository.
    /// </summary>
    public class CassettesRepository : BaseRepository
    {
        public CassettesRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {
        }

        /// <summary>
        /// Synchronously opens new cassette.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="capacity"></param>
        public void Open(long cassetteId, int capacity)
        {
            using KioskDbContext context = KioskDbContextFactory.CreateDbContext();
            // Id comes from the caller rather than the database, and OpenDate is stamped in UTC.
            // CloseDate, ClosedById and both send dates stay unset, which is what marks the
            // cassette as open and unreported for the queries below.
            Cassette cassette = new()
            {
                Id = cassetteId,
                Capacity = capacity,
                OpenDate = System.DateTime.UtcNow,
            };
            _ = context.Cassettes.Add(cassette);
            // Writes synchronously. No check is made for an existing open cassette, so several
            // rows with a null CloseDate can coexist, and the "last open" queries then choose
            // among them.
            _ = context.SaveChanges();
        }

        /// <summary>
        /// Closes cassette and inserts time, user id and external id to db.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="userId"></param>
        /// <param name="dateTime"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="externalId"></param>
        /// <returns></returns>
        public async Task<bool> CloseAsync(long cassetteId, int userId, System.DateTime dateTime, CancellationToken cancellationToken, string externalId = null)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Loaded with tracking, because the changes below are saved through this same context.
            Cassette cassette = await context.Cassettes.FirstOrDefaultAsync(x => x.Id == cassetteId, cancellationToken);

            // Returns false for an unknown id or an already closed cassette, so a second close
            // never overwrites the first close date or user.
            if (cassette == null || cassette.CloseDate != null)
            {
                return false;
            }

            cassette.ClosedById = userId;
            // dateTime is stored as given; unlike OpenDate, it is not converted to UTC here.
            cassette.CloseDate = dateTime;

            // A null or empty externalId leaves any stored ExternalId unchanged instead of
            // clearing it.
            if (!string.IsNullOrEmpty(externalId))
            {
                cassette.ExternalId = externalId;
            }

            _ = await context.SaveChangesAsync(cancellationToken);

            return true;
        }

        /// <summary>
        /// returns cassette bills found by cassette id.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<Bill>> GetBillsByIdAsync(long cassetteId, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Returns raw Bill rows with no filtering on payout or collection state; the list is
            // empty for an unknown cassette.
            return await context.Bills
                                        .Where(x => x.CassetteId == cassetteId)
                                        .AsNoTracking()
                                        .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// returns ordered cassette bills list with currency include found by cassette id.<br/>
        /// Order by currency id
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<Bill>> GetBillsByIdExAsync(long cassetteId, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Include loads each bill's Currency in the same query, and the ordering keeps bills
            // of one currency together; order within a currency is not defined.
            return await context.Bills
                                        .Where(x => x.CassetteId == cassetteId)
                                        .Include(x => x.Currency)
                                        .OrderBy(x => x.Currency.Id)
                                        .AsNoTracking()
                                        .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// returns list of cassette bills grouped by denominations.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="includePayoutBills"></param>
        /// <param name="token"></param>
        /// <returns>list of bills</returns>
        public async Task<List<Bill>> GetLastCassetteBillsInfoAsync(long cassetteId, bool? includePayoutBills = null, CancellationToken token = default)
        {
            // Picks its source in two steps. If the cassette has any partial-encashment row, only
            // bills tagged with the newest one are counted; otherwise the whole-cassette count
            // from GetCassetteBillsInfoAsync is returned. Either way each resulting Bill has only
            // Denomination and BillsCount filled.
            List<Bill> result = new();

            //try to get bills for latest partial encashment
            long? lastPartialEncashmentId = await GetLastPartialEncashmentIdForCassetteAsync(cassetteId, token);

            // Example: encashments 4 and 9 exist for this cassette, so lastPartialEncashmentId is
            // 9, and bills tagged with 4 or with no encashment are left out.
            if (lastPartialEncashmentId != null)
            {
                await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

                // Bills with a payout time or payout id are excluded as already dispensed;
                // EncashmentTime is not checked on this branch.
                var query = context.Bills
                    .AsNoTracking()
                    .Where(b => b.CassetteId == cassetteId &&
                                b.PartialEncashmentId == lastPartialEncashmentId &&
                                b.PayoutTime == null &&
                                b.PayoutId == null);

                if (includePayoutBills != null)
                {
                    // true keeps bills flagged IsInPayout. false keeps both false and null flags,
                    // since a null bool? is not equal to true. null skips this filter and counts
                    // both kinds together.
                    query = (bool)includePayoutBills ? query.Where(b => b.IsInPayout == true) : query.Where(b => b.IsInPayout != true);
                }

                // Grouping runs in SQL. For notes of 100, 100 and 500, the result is two Bills:
                // 100 with count 2 and 500 with count 1.
                result = query
                    .GroupBy(b => b.Denomination)
                    .Select(g => new Bill()
                    {
                        Denomination = g.Key,
                        BillsCount = g.Count()
                    })
                    .ToList();
            }
            else
            {
                result = await GetCassetteBillsInfoAsync(cassetteId, includePayoutBills);
            }

            return result;
        }

        /// <summary>
        /// returns id of latest partial encashment for cassette.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<long?> GetLastPartialEncashmentIdForCassetteAsync(long cassetteId, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Filters on CassId, the cassette link on partial encashments, and treats the highest
            // Id as the newest. Projecting only Id keeps the read small, and the result is null
            // when the cassette has no encashments.
            var encashment = await context.PartialEncashments
                .AsNoTracking()
                .Where(pe => pe.CassId == cassetteId)
                .OrderByDescending(pe => pe.Id)
                .Select(pe => new { pe.Id })
                .FirstOrDefaultAsync();

            return encashment?.Id;
        }

        /// <inheritdoc cref="GetLastCassetteBillsInfoAsync(long, bool?, CancellationToken)"/>
        public async Task<List<Bill>> GetCassetteBillsInfoAsync(long cassetteId, bool? includePayoutBills = null, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Whole-cassette count: excludes bills paid out (payout time or id set) and bills
            // already collected (EncashmentTime set), so only bills still attributed to the
            // cassette are counted.
            IQueryable<Bill> query = context.Bills
                .AsNoTracking()
                .Where(b => b.CassetteId == cassetteId &&
                            b.PayoutTime == null &&
                            b.PayoutId == null &&
                            b.EncashmentTime == null);

            if (includePayoutBills != null)
            {
                // Same three-way switch as in GetLastCassetteBillsInfoAsync, written with explicit
                // null and false checks.
                query = (bool)includePayoutBills ?
                    query.Where(b => b.IsInPayout == true) :
                    query.Where(b => b.IsInPayout == null || b.IsInPayout == false);
            }

            List<Bill> result = query
                .GroupBy(b => b.Denomination)
                .Select(g => new Bill()
                {
                    Denomination = g.Key,
                    BillsCount = g.Count()
                }).ToList();

            return result;
        }

        /// <summary>
        /// returns cassette close time found by cassette id.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<System.DateTime?> GetClosedTimeAsync(long cassetteId, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Returns null both for an unknown cassette and for one still open, so the result
            // alone cannot tell the two apart.
            Cassette cassette = await context.Cassettes
                                            .AsNoTracking()
                                            .FirstOrDefaultAsync(x => x.Id == cassetteId, cancellationToken);

            return cassette?.CloseDate;
        }

        /// <summary>
        /// Partial updates send time for opened cassette.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task MarkOpenedAsSendAsync(long cassetteId, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // ExecuteUpdateAsync issues one UPDATE without loading the row. It runs even if
            // OpenSendDate is already set, so a repeat call moves the stamp to the current UTC
            // time.
            _ = await context.Cassettes
                .AsNoTracking()
                .Where(x => x.Id == cassetteId)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(n => n.OpenSendDate, System.DateTime.UtcNow),
                cancellationToken);
        }

        /// <summary>
        /// Partial updates send time for closed cassette.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task MarkClosedAsSendAsync(long cassetteId, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Stamps CloseSendDate only on a closed cassette that has not been stamped yet. A
            // repeat call keeps the first report time, and an open cassette is left alone.
            _ = await context.Cassettes
                .Where(x => x.Id == cassetteId)
                .Where(x => x.CloseSendDate == null)
                .Where(x => x.CloseDate != null)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(n => n.CloseSendDate, System.DateTime.UtcNow),
                cancellationToken);

            // Then stamps every removed partial encashment of the cassette whose TimeRemovedSent is
            // null. The two updates run as separate statements, not inside
            // one transaction.
            _ = await context.PartialEncashments
                .Where(x => x.CassId == cassetteId)
                .Where(x => x.TimeRemoved != null)
                .Where(x => x.TimeRemovedSent == null)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(n => n.TimeRemovedSent, System.DateTime.UtcNow),
                cancellationToken);
        }

        /// <summary>
        /// returns first opened cassette not yet sent.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Cassette> GetOpenedReadyToSendAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Returns the lowest Id first, so unreported openings come out in id order.
            // MarkOpenedAsSendAsync must be called after reporting, or the same cassette is
            // returned again.
            return await context.Cassettes
                .AsNoTracking()
                .Where(x => x.OpenSendDate == null)
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Finds the lowest-Id cassette that has either an unreported close or a removed but
        /// unreported partial encashment. It returns that cassette as a detached Cassette shaped
        /// for reporting, with bill and payout-bill summaries attached, or null if none qualifies.
        /// </summary>
        public async Task<Cassette> GetClosedReadyToSendAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // GroupJoin acts as a left join here: a cassette with no pending encashment still
            // appears, with pe null. Only the first pending encashment per cassette is kept, and
            // no order is set inside the group.
            var query = await context.Cassettes
                .AsNoTracking()
                .GroupJoin(
                    context.PartialEncashments.AsNoTracking().Where(pe => pe.TimeRemoved != null && pe.TimeRemovedSent == null),
                    cassette => cassette.Id,
                    pe => pe.CassId,
                    (cassette, encashments) => new { cassette, pe = encashments.FirstOrDefault() }
                )
                .Where(x => (x.cassette.CloseSendDate == null && x.cassette.CloseDate != null) ||
                            (x.pe != null && x.pe.TimeRemoved != null && x.pe.TimeRemovedSent == null))
                .OrderBy(x => x.cassette.Id)
                .Select(x => new
                {
                    x.cassette.Id,
                    x.cassette.OpenDate,
                    CloseDate = x.pe.TimeRemoved ?? x.cassette.CloseDate,
                    OpenSendDate = x.cassette.OpenDate,
                    CloseSendDate = x.pe.TimeRemovedSent ?? x.cassette.CloseSendDate,
                    x.cassette.Capacity,
                    ClosedById = x.pe.RemovedBy ?? x.cassette.ClosedById,
                    IsPartialEncashment = x.pe != null ? (bool?)true : x.cassette.IsPartialEncashment,
                    x.cassette.ExternalId
                })
                .FirstOrDefaultAsync(cancellationToken);

            // The projection prefers the encashment's values. For example, a cassette closed at
            // 10:00 that also has an encashment removed at 12:00 by user 7 yields CloseDate 12:00,
            // ClosedById 7 and IsPartialEncashment true.
            Cassette result = null;

            if (query != null)
            {
                // The projected OpenSendDate and CloseSendDate are not copied, so both stay unset
                // on the returned object.
                result = new Cassette
                {
                    Id = query.Id,
                    OpenDate = query.OpenDate,
                    CloseDate = query.CloseDate,
                    Capacity = query.Capacity,
                    ClosedById = query.ClosedById,
                    IsPartialEncashment = query.IsPartialEncashment
                };

                // Получаем связанные Bills для найденного cassette
                result.Bills = await GetLastCassetteBillsInfoAsync(query.Id, false);
                // Calling with false and then true splits the notes into accepted bills and bills
                // flagged for payout. Each call opens its own contexts, so these counts are read
                // separately from the cassette row.
                result.PayoutBills = await GetLastCassetteBillsInfoAsync(query.Id, true);
                result.ExternalId = query.ExternalId;
            }

            return result;
        }

        /// <summary>
        /// With includeOpen true, counts cassettes whose opening is unreported. With includeOpen
        /// false or includeClose true, also counts cassettes that are closed and unreported, or
        /// whose joined encashment is removed and unreported. Here the join takes the first removed
        /// and unreported encashment, and the count is per cassette, not per encashment.
        /// </summary>
        public async Task<int> GetReadyToSendCountAsync(bool includeOpen, bool includeClose, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            var query = context.Cassettes
                .AsNoTracking()
                .GroupJoin(
                    context.PartialEncashments.AsNoTracking().Where(pe => pe.TimeRemoved != null && pe.TimeRemovedSent == null),
                    cassette => cassette.Id,
                    encashment => encashment.CassId,
                    (cassette, encashments) => new { cassette, encashment = encashments.FirstOrDefault() }
                )
                .Where(x =>
                    ((!includeOpen || includeClose) &&
                        ((x.cassette.CloseSendDate == null && x.cassette.CloseDate != null) ||
                         (x.encashment != null && x.encashment.TimeRemovedSent == null && x.encashment.TimeRemoved != null))) ||
                    (includeOpen && x.cassette.OpenSendDate == null));

            return await query.CountAsync(cancellationToken);
        }

        /// <summary>
        /// returns last opened cassette from db.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Cassette> GetLastOpenAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Takes the newest OpenDate among unclosed cassettes. Bills are loaded as raw rows,
            // not the per-denomination summaries that GetById builds.
            return await context.Cassettes
                                        .AsNoTracking()
                                        .Where(x => x.CloseDate == null)
                                        .Include(x => x.Bills)
                                        .OrderByDescending(x => x.OpenDate)
                                        .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// returns id of last opened cassette from db.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<long> GetLastOpenIdAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            Cassette cassette = await context.Cassettes
                                        .AsNoTracking()
                                        .Where(x => x.CloseDate == null)
                                        .OrderByDescending(x => x.OpenDate)
                                        .FirstOrDefaultAsync(cancellationToken);

            // Returns 0, not null, when no cassette is open.
            return cassette?.Id ?? 0;
        }

        /// <summary>
        /// returns id of last opened cassette from db with any date.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<long> GetLastIdAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // No ordering is applied, so with more than one unclosed cassette, the row returned is
            // whichever the database yields first; returns 0 when none is open.
            Cassette cassette = await context.Cassettes
                                        .AsNoTracking()
                                        .FirstOrDefaultAsync(x => x.CloseDate == null, cancellationToken);

            return cassette?.Id ?? 0;
        }

        /// <summary>
        /// Synchronously returns an Id of last opened cassette.<br/>
        /// If no value, null.
        /// </summary>
        /// <returns></returns>
        public long? GetLastId()
        {
            using var context = KioskDbContextFactory.CreateDbContext();

            var cassette = context.Cassettes
                .AsNoTracking()
                .FirstOrDefault(x => x.CloseDate == null);

            // Same lookup as GetLastIdAsync, but synchronous and returning null instead of 0 when
            // nothing is open.
            return cassette?.Id;
        }

        /// <summary>
        /// returns last closed cassette.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Cassette> GetLastClosedAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Takes the highest Id among closed cassettes, not the latest CloseDate; Bills are raw
            // rows.
            return await context.Cassettes
                                        .AsNoTracking()
                                        .Where(x => x.CloseDate != null)
                                        .Include(x => x.Bills)
                                        .OrderByDescending(x => x.Id)
                                        .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// returns cassette by id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Cassette> GetById(long id, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            Cassette cassette = await context.Cassettes
                                        .AsNoTracking()
                                        .Where(x => x.Id == id)
                                        .OrderByDescending(x => x.OpenDate)
                                        .FirstOrDefaultAsync(cancellationToken);

            // Bills and PayoutBills are replaced by per-denomination summaries, so each entry on
            // the returned cassette carries only Denomination and BillsCount.
            if (cassette != null)
            {
                cassette.Bills = await GetLastCassetteBillsInfoAsync(cassette.Id, false);
                cassette.PayoutBills = await GetLastCassetteBillsInfoAsync(cassette.Id, true);
            }

            return cassette;
        }

        /// <summary>
        /// returns cassette by external id.
        /// </summary>
        /// <param name="externalId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<Cassette> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Exact match on ExternalId. A null argument matches cassettes whose ExternalId is
            // null, since EF Core translates equality with a null parameter to IS NULL. Bills are
            // raw rows.
            return await context.Cassettes
                                        .AsNoTracking()
                                        .Where(x => x.ExternalId == externalId)
                                        .Include(x => x.Bills)
                                        .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<long?> GetLastRemovedCassetteAsyncId(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Looks at partial encashments of all cassettes and returns the newest encashment's
            // own Id, not its CassId; returns null when there are none.
            var last = await context.PartialEncashments
                                    .AsNoTracking()
                                    .OrderByDescending(pe => pe.Id)
                                    .Select(pe => new { pe.Id })
                                    .FirstOrDefaultAsync(cancellationToken);

            return last?.Id;
        }

        /// <summary>
        /// returns the cassette of the newest partial encashment, as GetById gives it, or null when
        /// there is none.
        /// </summary>
        public async Task<Cassette> GetLastRemovedCassetteAsync(CancellationToken cancellationToken)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            var cassId = await context.PartialEncashments
                                    .AsNoTracking()
                                    .OrderByDescending(pe => pe.Id)
                                    .Select(pe => (long?)pe.CassId)
                                    .FirstOrDefaultAsync(cancellationToken);

            return cassId is null ? null : await GetById(cassId.Value, cancellationToken);
        }

        /// <summary>
        /// Deletes cassette by id.
        /// </summary>
        /// <param name="cassetteId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DeleteAsync(long cassetteId, CancellationToken cancellationToken = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // Deletes in a single statement without loading the row; deleting an id that does not
            // exist changes nothing.
            _ = await context.Cassettes
                .Where(x => x.Id == cassetteId)
                .ExecuteDeleteAsync(cancellationToken);
        }

        /// <summary>
        /// Deletes closed cassettes older then dateTime.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DeleteClosedForPeriodAsync(System.DateTime dateTime, CancellationToken cancellationToken = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Removes only cassettes that closed before dateTime and whose close has been
            // reported. Open cassettes never match, because a null CloseDate fails the comparison,
            // and unreported ones are kept until MarkClosedAsSendAsync stamps them.
            _ = await context.Cassettes
                .Where(x => x.CloseDate < dateTime && x.CloseSendDate != null)
                .ExecuteDeleteAsync(cancellationToken);
        }
    }
}
