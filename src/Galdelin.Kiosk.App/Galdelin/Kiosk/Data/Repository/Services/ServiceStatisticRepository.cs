/*
 * Keeps two kinds of usage counters in SQLite and opens a fresh context for every call.
 * KioskStatistic rows are keyed by statistic type, object and accounting date. ServiceStatistic
 * rows are keyed by transition source, service, button, group and multi-context flag. A choice is
 * recorded with AddServiceStatisticAsync, whose returned Id is later passed to
 * IncreaseNumberOfPaymentsAsync. An upload cycle reads due rows with a Get…ToSendAsync method and
 * hands the same list to the matching Mark method, which clears NeedToSend and stamps
 * LastSendDate; DeleteSentForPeriodAsync then removes sent service rows older than a cutoff.
 */
using Galdelin.Kiosk.Data.Model.Statistic;
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.DB;
using Microsoft.EntityFrameworkCore;

namespace Galdelin.Kiosk.Data.Repository.Services
{
    public class ServiceStatisticRepository : BaseRepository, IDBStatisticManager
    {
        private readonly SettingsConfig.SettingsManager _settingsManager;
        /// <summary>
        /// Read through the settings manager on every access rather than copied at construction.
        /// </summary>
        protected SettingsConfig.Settings Settings => _settingsManager.Settings;
        protected StatisticsSettings StatisticsSettings => Settings.StatisticsSettings;

        public ServiceStatisticRepository(IKioskDbContextFactory kioskDbContextFactory, SettingsConfig.SettingsManager settingsManager) : base(kioskDbContextFactory)
        {
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Replaces the whole StatisticTypes table with the given list. Null or empty input returns
        /// early, so it never empties the table.
        /// </summary>
        public async Task UpdateStatisticsTypesAsync(List<StatisticTypes> info, CancellationToken token = default)
        {
            if (info == null || info.Count == 0)
                return;

            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // ExecuteDeleteAsync runs at once as its own statement, separate from the
            // SaveChangesAsync that inserts the new rows below; both commit together.
            await using var transaction = await context.Database.BeginTransactionAsync(token);
            await context.StatisticTypes.ExecuteDeleteAsync(token);
            await context.StatisticTypes.AddRangeAsync(info, token);
            await context.SaveChangesAsync(token);
            await transaction.CommitAsync(token);
        }

        public async Task<StatisticTypes> GetStatisticTypeAsync(int typeId, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Returns null when no type has this Id.
            return await context.StatisticTypes.AsNoTracking().FirstOrDefaultAsync(x => x.Id == typeId, token);
        }

        public async Task<List<KioskStatistic>> GetStatisticsToSendAsync(CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // A row is due when flagged and either never sent or last sent more than its type's
            // SendingFrequency seconds ago. For example, with a frequency of 3600, a row sent at
            // 10:00 is skipped at 10:30 and due after 11:00. Rows whose StatisticTypeId matches no
            // type drop out of the inner join.
            return await context.KioskStatistics.Join(context.StatisticTypes, kst => kst.StatisticTypeId, st => st.Id, (kst, st) => new { st, kst })
                .Where(x => x.kst.NeedToSend == true && (x.kst.LastSendDate == null || x.kst.LastSendDate < DateTime.Now.AddSeconds(-x.st.SendingFrequency))).Select(x => x.kst).AsNoTracking().ToListAsync(token);
        }

        public async Task MarkStatisticsAsSentAsync(List<KioskStatistic> kStatistics, CancellationToken token = default)
        {
            if (kStatistics == null || kStatistics.Count == 0)
                return;

            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Only the Ids are used, so other fields of the passed objects have no effect.
            var ids = kStatistics.Select(x => x.KioskStatisticId).ToList();

            await context.KioskStatistics.Where(x => ids.Contains(x.KioskStatisticId)).ExecuteUpdateAsync(setters => setters.SetProperty(x => x.NeedToSend, false).SetProperty(x => x.LastSendDate, DateTime.Now), token);
        }

        public async Task<KioskStatistic> GetKioskStatisticAsync(int statisticTypeId, int? objId, DateTime accountingTime, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // AccountingDate must match exactly, so lookups find a row only with the same time
            // value it was stored with. A null objId matches rows whose StatisticObjectId is null.
            // Returns null when none matches.
            return await context.KioskStatistics.AsNoTracking().FirstOrDefaultAsync(x => x.StatisticTypeId == statisticTypeId && x.StatisticObjectId == objId && x.AccountingDate == accountingTime, token);
        }

        public async Task UpdateKioskStatisticAsync(int kioskStatisticId, decimal addStatisticValue, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Counts one event per call in a single SQL statement and flags the row for sending
            // again. For example, a count of 4 and a value of 250 plus 100 become 5 and 350. An
            // unknown Id changes nothing and raises no error.
            await context.KioskStatistics.Where(x => x.KioskStatisticId == kioskStatisticId).ExecuteUpdateAsync(setters => setters.SetProperty(x => x.StatisticCount, x => x.StatisticCount + 1)
                .SetProperty(x => x.StatisticValue, x => x.StatisticValue + addStatisticValue)
                .SetProperty(x => x.NeedToSend, true), cancellationToken: token);
        }

        public async Task InsertKioskStatisticAsync(KioskStatistic kioskStatistic, CancellationToken token = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Saved exactly as given, including whatever NeedToSend and dates the caller set.
            await context.KioskStatistics.AddAsync(kioskStatistic, token);
            await context.SaveChangesAsync(token);
        }

        public async Task DeleteSentForPeriodAsync(DateTime dateTime, CancellationToken cancellationToken = default)
        {
            await using KioskDbContext context = await KioskDbContextFactory.CreateDbContextAsync(cancellationToken);
            // Affects only ServiceStatistic rows. Never-sent rows have a null LastSendDate, which
            // fails the comparison, so they are kept, as are sent rows that have been flagged
            // again.
            await context.ServicesStatistic.Where(x => x.LastSendDate < dateTime && x.NeedToSend == false)
                .ExecuteDeleteAsync(cancellationToken);
        }

        public async Task<long> AddServiceStatisticAsync(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Finds the newest row for this exact key whatever its NeedToSend state. An already
            // sent row is therefore reused and flagged again rather than a new row being started.
            // Null buttonId or servGroupId match null columns.
            var statistic = await context.ServicesStatistic.Where(x => x.StatisticType == transitionFrom
                    && x.ServiceId == servId
                    && x.ButtonId == buttonId
                    && x.ServGroupId == servGroupId
                    && x.IsMultiContext == isMultiContext)
                .OrderByDescending(x => x.StartOfStatisticCollection).FirstOrDefaultAsync(token);

            if (statistic != null)
            {
                // Increments in the database, so concurrent calls don't overwrite each other's
                // counts.
                await context.ServicesStatistic.Where(x => x.Id == statistic!.Id).ExecuteUpdateAsync(
                    setters => setters.SetProperty(x => x.NumberOfTransitions, x => x.NumberOfTransitions + 1).SetProperty(x => x.NeedToSend, true), token);

                return statistic!.Id;
            }
            else
            {
                // First sighting of this key: one transition and no payments yet.
                var newSatistic = new ServiceStatistic
                {
                    StatisticType = transitionFrom,
                    ServiceId = servId,
                    ButtonId = buttonId,
                    ServGroupId = servGroupId,
                    IsMultiContext = isMultiContext,
                    NumberOfTransitions = 1,
                    NeedToSend = true,
                    StartOfStatisticCollection = DateTime.Now,
                    NumberOfTransactions = 0
                };

                // InsertServiceStatisticAsync resets StartOfStatisticCollection to the time of the
                // insert.
                return await InsertServiceStatisticAsync(newSatistic);
            }
        }

        public async Task IncreaseNumberOfPaymentsAsync(IEnumerable<long> serviceStatisticIds, CancellationToken token = default)
        {
            if (serviceStatisticIds == null || !serviceStatisticIds.Any())
                return;

            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            // Duplicate Ids collapse into one update each. For example, [7, 7, 9] adds 2 to row 7
            // and 1 to row 9. Unlike transitions, payments do not flag the row for sending.
            var groups = serviceStatisticIds.GroupBy(id => id)
                .Select(g => (Id: g.Key, Count: g.Count())).ToList();

            foreach (var group in groups)
            {
                // Each distinct Id gets its own UPDATE statement.
                await context.ServicesStatistic.Where(x => x.Id == group.Id).ExecuteUpdateAsync(
                    setters => setters.SetProperty(x => x.NumberOfTransactions, x => x.NumberOfTransactions + group.Count), token);
            }
        }

        public async Task<List<ServiceStatistic>> GetServiceStatisticsToSendAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Rows become due once collection started at least ServicesStatisticSendInterval hours
            // ago. For example, with 24 hours, only rows started a day or more before now qualify.
            var period = DateTime.Now.AddHours(StatisticsSettings.ServicesStatisticSendInterval * -1);
            return await context.ServicesStatistic.Where(x => x.StartOfStatisticCollection <= period && x.NeedToSend == true).ToListAsync(token);
        }

        public async Task MarkServiceStatisticsAsSendAsync(List<ServiceStatistic> serviceStatistics, CancellationToken token = default)
        {
            if (serviceStatistics == null || serviceStatistics.Count == 0)
                return;

            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);

            var ids = serviceStatistics.Select(x => x.Id).ToList();

            // Captured once, so every row in the batch gets the same LastSendDate.
            var now = DateTime.Now;
            await context.ServicesStatistic.Where(x => ids.Contains(x.Id)).ExecuteUpdateAsync(
               setters => setters.SetProperty(x => x.LastSendDate, now)
               .SetProperty(x => x.NeedToSend, false), token);
        }

        public async Task<ServiceStatistic> GetLastServiceStatisticAsync(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Unlike AddServiceStatisticAsync, only rows still awaiting sending are considered,
            // and the newest is chosen by Id.
            var query = context.ServicesStatistic
                .Where(x => x.StatisticType == transitionFrom
                         && x.ServiceId == servId
                         && x.IsMultiContext == isMultiContext
                         && x.NeedToSend == true);

            // An absent button or group matches only rows where that column is null.
            if (buttonId.HasValue)
                query = query.Where(x => x.ButtonId == buttonId);
            else
                query = query.Where(x => x.ButtonId == null);

            if (servGroupId.HasValue)
                query = query.Where(x => x.ServGroupId == servGroupId);
            else
                query = query.Where(x => x.ServGroupId == null);

            return await query
                .OrderByDescending(x => x.Id)
                .FirstOrDefaultAsync(token);
        }


        public async Task UpdateServiceStatisticAsync(int serviceStatisticId, int numberOfTransitions = 1, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Adds the given number of transitions without flagging the row for sending.
            await context.ServicesStatistic.Where(x => x.Id == serviceStatisticId).ExecuteUpdateAsync(
               setters => setters.SetProperty(x => x.NumberOfTransitions, x => x.NumberOfTransitions + numberOfTransitions), token);
        }

        public async Task<long> InsertServiceStatisticAsync(ServiceStatistic serviceStatistic, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Any start time set by the caller is overwritten with the current local time.
            serviceStatistic.StartOfStatisticCollection = DateTime.Now;
            await context.ServicesStatistic.AddAsync(serviceStatistic, token);
            await context.SaveChangesAsync(token);

            // Returns the Id as it stands after the save.
            return serviceStatistic.Id;
        }
    }
}
