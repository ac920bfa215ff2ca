/*
 * Stores which banknote denominations the kiosk accepts and answers acceptance checks. UpdateAsync
 * replaces the whole table and drops the shared cache. The synchronous CanAcceptBill and
 * GetAcceptedBills read a static dictionary that GetCache rebuilds from the database when it is
 * missing. The async methods query the table directly each time. In both single-denomination
 * checks, a denomination with no row counts as accepted.
 */
using Galdelin.Kiosk.Data.Model.Payments;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Data.Repository.Payments
{
    public class BillAcceptInfosRepository : BaseRepository, global::Interfaces.DB.IDBBillsManager
    {
        private static readonly object _lock = new();

        private readonly ILogger<BillAcceptInfosRepository> _logger;

        /// <summary>
        /// Static, so all instances share one cache; null means the next synchronous read must
        /// reload it.
        /// </summary>
        private static ConcurrentDictionary<decimal, bool> _billAcceptCache;

        public BillAcceptInfosRepository(ILogger<BillAcceptInfosRepository> logger, IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory)
        {
            _logger = logger;
        }

        public async Task UpdateAsync(List<BillAcceptInfo> infos, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            // clear table
            await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
            await context.BillAcceptInfos.ExecuteDeleteAsync(cancellationToken);

            //set current date time to all items
            foreach (var item in infos)
            {
                // Only items without a time get the current local time; times already set are
                // kept.
                if (item.TimeAdded == default)
                {
                    item.TimeAdded = DateTime.Now;
                }
            }

            // The delete above already ran as its own statement, while the new rows are written
            // only at SaveChangesAsync; both commit together, so a failed save keeps the old rows.
            await context.BillAcceptInfos.AddRangeAsync(infos, cancellationToken);
            await context.SaveChangesAsync(cancellationToken);
            await transaction.CommitAsync(cancellationToken);

            // Clearing the cache under the same lock GetCache uses makes the next synchronous
            // check reload from the database.
            lock (_lock)
            {
                _billAcceptCache = null;
            }
        }

        public async Task<bool> CanAcceptBillAsync(decimal denomination, CancellationToken cancellationToken)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);

            try
            {
                var item = await context.BillAcceptInfos
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Denomination == denomination, cancellationToken);

                // A missing row yields true and any exception yields false. For example, 500 with
                // no row returns true, and a failed query returns false.
                return item?.CanAccept ?? true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return false;
            }
        }

        public bool CanAcceptBill(decimal denomination)
        {
            var cache = GetCache();
            // True when the denomination is absent from the cache or mapped to true. For example,
            // a cache of {100: false} gives false for 100 and true for 200.
            return !cache.TryGetValue(denomination, out var canAccept) || canAccept;
        }

        public List<int> GetAcceptedBills()
        {
            var cache = GetCache();

            // Keeps only accepted denominations, sorted ascending. The cast to int drops any
            // fraction, so 5.5 becomes 5.
            return cache
                .Where(kvp => kvp.Value)
                .OrderBy(kvp => kvp.Key)
                .Select(kvp => (int)kvp.Key)
                .ToList();
        }

        public async Task<List<int>> GetAcceptedBillsAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Unlike GetAcceptedBills, this reads the table rather than the cache and applies no
            // ordering.
            var result = await context.BillAcceptInfos.AsNoTracking()
                .Where(x => x.CanAccept)
                .Select(x => (int)x.Denomination)
                .ToListAsync(token);

            return result;
        }

        private ConcurrentDictionary<decimal, bool> GetCache()
        {
            // The outer null test skips the lock once the cache exists. The inner test stops a
            // thread that waited on the lock from loading a second time.
            if (_billAcceptCache == null)
            {
                lock (_lock)
                {
                    if (_billAcceptCache == null)
                    {
                        try
                        {
                            using var context = KioskDbContextFactory.CreateDbContext();

                            // Grouping keeps the first row for each denomination, so duplicate
                            // rows cannot make ToDictionary throw on a repeated key.
                            var billAcceptInfoDictionary = context.BillAcceptInfos
                                .AsNoTracking()
                                .GroupBy(x => x.Denomination)
                                .Select(g => g.First())
                                .ToDictionary(x => x.Denomination, x => x.CanAccept);

                            _billAcceptCache = new ConcurrentDictionary<decimal, bool>(billAcceptInfoDictionary);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            // On failure an empty dictionary is returned but not stored, so the
                            // next call tries the database again. Meanwhile CanAcceptBill treats
                            // every bill as accepted, and GetAcceptedBills returns an empty list.
                            return new ConcurrentDictionary<decimal, bool>();
                        }
                    }
                }
            }
            return _billAcceptCache;
        }
    }
}
