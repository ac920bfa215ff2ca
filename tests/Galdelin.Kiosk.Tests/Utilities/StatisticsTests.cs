/*
 * Tests for the kiosk statistics against the shared database host's started app. The first test
 * registers two statistic types, then reports events through the singleton accounter. The second
 * feeds service selections through accounter variables and direct calls, then adds payments to
 * them. Some reports are not awaited, so both tests poll the tables through ReadAsync until the
 * expected totals appear.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Tests.Database;
using Garvifen.BusinessObjects.KioskApi.FrontToProcess.Enums;
using Garvifen.BusinessObjects.Statistic;
using Interfaces.DB;
using Interfaces.Statistic;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;
using StatisticTypeRow = Galdelin.Kiosk.Data.Model.Statistic.StatisticTypes;

namespace Galdelin.Kiosk.Tests.Utilities;

/// <summary>
/// The kiosk statistics (050, AddKioskStatistic) as the started program has them, over the store its
/// AddDatabase registers (034's ServiceStatisticRepository), on the kiosk's kiosk.db.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class StatisticsTests(DatabaseHost host) : IClassFixture<DatabaseHost>
{
    /// <summary>
    /// A new context for each read means every poll sees rows written since the last one, not a
    /// tracked snapshot.
    /// </summary>
    private async Task<List<T>> ReadAsync<T>(Func<Data.Repository.KioskDbContext, IQueryable<T>> query)
    {
        await using var context = host.Context();
        return await query(context).ToListAsync();
    }

    [Fact]
    public async Task Reported_events_are_counted_per_type_object_and_period_and_unknown_types_are_dropped()
    {
        IServiceProvider provider = host.App.Services;
        await provider.GetRequiredService<IDBStatisticManager>().UpdateStatisticsTypesAsync(
        [
            new StatisticTypeRow { Id = (int)StatisticTypes.ReturnedBills, StatisticAuthorId = 1, GroupingPeriodType = (int)StatisticGroupPeriodType.Day, SendingFrequency = 3600 },
            new StatisticTypeRow { Id = (int)StatisticTypes.ValidationError, StatisticAuthorId = 1, GroupingPeriodType = (int)StatisticGroupPeriodType.Hour, SendingFrequency = 3600 },
        ]);
        var accounter = provider.GetRequiredService<IStatisticAccounter>();
        // One accounter instance serves the whole app, so the counts from both kinds of calls
        // below add up in the same place.
        Assert.Same(accounter, provider.GetRequiredService<IStatisticAccounter>());

        // What the payments receiver (022) reports for each rejected bill, and the requisites check (025) for a failed validation.
        int invalid = (int)BillReturnedByValidator.InvalidDenomination;
        await accounter.AddAsync(StatisticTypes.BillReturnedByValidator, invalid, 1);
        await accounter.AddAsync(StatisticTypes.BillReturnedByValidator, invalid, 1);
        await accounter.AddAsync(StatisticTypes.BillReturnedByValidator, 2, 1);
        await accounter.AddAsync(StatisticTypes.Validations, 2, 0);
        await accounter.AddAsync(StatisticTypes.ObjectSize, 1, 5);
        accounter.Add(StatisticTypes.BillReturnedByValidator, invalid, 1);

        var rows = new List<Data.Model.Statistic.KioskStatistic>();
        // The loop polls at most 50 times, 100 ms apart (about 5 s). It stops once the
        // invalid-denomination row reaches 3, because the Add call writes in the background.
        for (int i = 0; i < 50 && rows.FirstOrDefault(r => r.StatisticObjectId == invalid)?.StatisticCount != 3; i++)
        {
            await Task.Delay(100);
            rows = await ReadAsync(c => c.KioskStatistics.AsNoTracking().OrderBy(r => r.KioskStatisticId));
        }

        // The three rows are ReturnedBills for the invalid denomination, ReturnedBills for object
        // 2, and ValidationError.
        Assert.Equal(3, rows.Count);
        var returned = rows.Single(r => r.StatisticTypeId == (int)StatisticTypes.ReturnedBills && r.StatisticObjectId == invalid);
        // The value is the sum of the reported values (1 + 1 + 1 = 3). Day grouping puts the
        // accounting date at today's midnight.
        Assert.Equal((3, 3m, DateTime.Today, true), (returned.StatisticCount, returned.StatisticValue, returned.AccountingDate, returned.NeedToSend));
        Assert.Equal(1, rows.Single(r => r.StatisticTypeId == (int)StatisticTypes.ReturnedBills && r.StatisticObjectId == 2).StatisticCount);
        var validation = rows.Single(r => r.StatisticTypeId == (int)StatisticTypes.ValidationError);
        // Hour grouping truncates the time to the whole hour, for example 14:37:12 becomes
        // 14:00:00, so the remainder is zero.
        Assert.Equal(TimeSpan.Zero, validation.AccountingDate - validation.AccountingDate.Date.AddHours(validation.AccountingDate.Hour));
        Assert.DoesNotContain(rows, r => r.StatisticTypeId == (int)StatisticTypes.ObjectSize);
    }

    [Fact]
    public async Task A_chosen_service_is_counted_from_the_source_the_screens_left_and_its_payments_are_added()
    {
        IServiceProvider provider = host.App.Services;
        // This settings object is shared by the app and changed below, which is why the finally
        // block restores the flag.
        var statistics = provider.GetRequiredService<SettingsManager>().Settings.StatisticsSettings;
        bool enabled = statistics.EnableServicesStatistic;
        var accounter = provider.GetRequiredService<IStatisticAccounter>();
        try
        {
            // The screens leave the source (as an int) and the services context (048) the group.
            accounter.AddVariable("ServiceSourceStatistic", (int)ServiceStatisticType.FromSearch);
            accounter.AddVariable("ServiceSourceStatisticGroupId", 7);
            var ids = new List<long>();
            // addedStatistic receives the id of the service statistic row that was counted.
            await accounter.AddServiceStatisticAsync(42, addedStatistic: id => { ids.Add(id); return Task.CompletedTask; });
            // The source variable is used up by the call that reads it.
            Assert.False(accounter.HasVariable("ServiceSourceStatistic"));
            // Without a source left by a screen, nothing is counted.
            await accounter.AddServiceStatisticAsync(42, addedStatistic: id => { ids.Add(id); return Task.CompletedTask; });
            // The explicit source, service and group match the first selection, so the same row is
            // counted again. This makes the ids equal and brings that row's transitions to 2.
            await accounter.AddServiceStatisticAsync(ServiceStatisticType.FromSearch, 42, null, 7, addedStatistic: id => { ids.Add(id); return Task.CompletedTask; });
            Assert.Equal(2, ids.Count);
            Assert.Equal(ids[0], ids[1]);

            // Switched off, a selection is not counted; switched on, it is.
            statistics.EnableServicesStatistic = false;
            accounter.AddServiceStatistic(ServiceStatisticType.FromMainMenu, 5);
            statistics.EnableServicesStatistic = true;
            var counted = new TaskCompletionSource<long>();
            // AddServiceStatistic is not awaitable, so completion is observed through the
            // callback.
            accounter.AddServiceStatistic(ServiceStatisticType.FromMainMenu, 6, addedStatistic: id => { counted.SetResult(id); return Task.CompletedTask; });
            await counted.Task.WaitAsync(TimeSpan.FromSeconds(5));

            // The first id appears twice, so its row gets 2 transactions and the main-menu row
            // gets 1, for a total of 3.
            accounter.IncreaseNumberOfPayments([ids[0], ids[0], counted.Task.Result]);
            var rows = new List<Data.Model.Statistic.ServiceStatistic>();
            for (int i = 0; i < 50 && rows.Sum(r => r.NumberOfTransactions) != 3; i++)
            {
                await Task.Delay(100);
                rows = await ReadAsync(c => c.ServicesStatistic.AsNoTracking().OrderBy(r => r.Id));
            }

            Assert.Equal(2, rows.Count);
            // ButtonId stays null because no button was given.
            Assert.Equal((ServiceStatisticType.FromSearch, 42, 7, (int?)null, 2, 2), (rows[0].StatisticType, rows[0].ServiceId, rows[0].ServGroupId.Value, rows[0].ButtonId, rows[0].NumberOfTransitions, rows[0].NumberOfTransactions));
            Assert.Equal((ServiceStatisticType.FromMainMenu, 6, 1, 1), (rows[1].StatisticType, rows[1].ServiceId, rows[1].NumberOfTransitions, rows[1].NumberOfTransactions));
        }
        finally
        {
            // Restores the original flag, even if an assertion failed.
            statistics.EnableServicesStatistic = enabled;
        }
    }
}
