/*
 * Accumulates kiosk usage statistics and service-selection records, and hands them to the
 * IDBStatisticManager store. Each counter event is first given its statistic type, read from the
 * store. Its time is then rounded down to the start of that type's grouping period. Events that
 * land in the same type, object and period are folded into one row. Service selections can take
 * their source from values that earlier screens left in Variables. The synchronous entry points
 * queue work on the thread pool and return at once.
 */
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Interfaces.DB;
using Interfaces.DB;
using Interfaces.Statistic;
using SettingsConfig;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Statistic;

namespace Galdelin.Kiosk.Statistic;

internal class StatisticsManager: IStatisticAccounter
{
    private readonly ILogger<StatisticsManager> _logger;
    private readonly SettingsManager _settingsManager;


    /// <summary>
    /// All reads and writes of counters, service statistics and payment counts go through this
    /// store.
    /// </summary>
    private readonly IDBStatisticManager StatisticManager;

    protected Settings Settings => _settingsManager.Settings;

    protected StatisticsSettings StatisticsSettings => Settings.StatisticsSettings;
    /// <summary>
    /// AddVariable, RemoveVariable and ClearVariables take this lock.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Screens use this as a scratch area between steps. Because the class is registered as a
    /// singleton, the values last for the whole process until they are removed or cleared.
    /// </summary>
    public  Dictionary<string, object> Variables { get; private set; } = [];

    public StatisticsManager(ILogger<StatisticsManager> logger, SettingsManager settingsManager, IDBStatisticManager DBStatisticManager)
    {
        _logger = logger;
        _settingsManager = settingsManager;
        StatisticManager = DBStatisticManager;
        
    }

    public void Add(StatisticTypes type, int objectId, decimal value = 0)
    {
        Add(new StatisticEventArgs((int) type, objectId, value));
    }

    /// <summary>
    /// Runs as fire-and-forget: the caller does not wait, and failures are only logged inside
    /// SaveStatisticEventAsync.
    /// </summary>
    public void Add(StatisticEventArgs args)
    {
        Task.Run(async () =>
        {
            await AddAsync(args);
        });
    }

    public Task AddAsync(StatisticTypes type, int objectId, decimal value = 0, CancellationToken token = default)
    {
        return AddAsync(new StatisticEventArgs((int) type, objectId, value), token);
    }

    public Task AddAsync(StatisticEventArgs args, CancellationToken token = default)
    {
        return SaveStatisticEventAsync(args, token);
    }   

    /// <summary>
    /// When EnableServicesStatistic is off, nothing is recorded and addedStatistic is never called.
    /// </summary>
    public void AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false, Func<long,Task>? addedStatistic = null)
    {
        if (!StatisticsSettings.EnableServicesStatistic)
        {
            return;
        }
        Task.Run(async () =>
        {
            await AddServiceStatisticAsync(transitionFrom,servId,buttonId,servGroupId,isMultiContext,addedStatistic);
        });
    }

    public void AddServiceStatistic(int servId, bool isMultiContext = false, Func<long, Task>? addedStatistic = null)
    {
        if (!StatisticsSettings.EnableServicesStatistic)
        {
            return;
        }
        Task.Run(async () =>
        {
            await AddServiceStatisticAsync(servId,isMultiContext,addedStatistic);
        });
    }

    /// <summary>
    /// addedStatistic receives the id of the new service statistic row, for example so that
    /// IncreaseNumberOfPayments can be called later. If the store call throws, the error is logged
    /// and the callback is skipped.
    /// </summary>
    public async Task AddServiceStatisticAsync(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null,  bool isMultiContext = false, Func<long,Task>? addedStatistic = null, CancellationToken token = default)
    {
        try
        {
            var id = await StatisticManager.AddServiceStatisticAsync(transitionFrom, servId, buttonId, servGroupId, isMultiContext, token);

            if (addedStatistic != null)
            {
                await addedStatistic.Invoke(id);
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Помилка при додаванні ServiceStatistic");
        }
    }

    /// <summary>
    /// Records nothing unless an earlier screen stored "ServiceSourceStatistic" with AddVariable.
    /// </summary>
    public async Task AddServiceStatisticAsync(int servId, bool isMultiContext = false, Func<long, Task>? addedStatistic = null, CancellationToken token = default)
    {
        if (Variables.TryGetValue("ServiceSourceStatistic", out var sourceStatistic))
        {
            // A missing key, or a value that is not a boxed int, gives null.
            int? buttonId = Variables.TryGetValue("ServiceSourceStatisticButtonId", out var buttonIdObj) ? buttonIdObj as int? : null;
            int? groupId = Variables.TryGetValue("ServiceSourceStatisticGroupId", out var groupIdObj) ? groupIdObj as int? : null;
            
            var id = await StatisticManager.AddServiceStatisticAsync((ServiceStatisticType)sourceStatistic,servId,buttonId,groupId,isMultiContext);

            if (addedStatistic != null)
            {
                await addedStatistic.Invoke(id);
            }
            // The three source keys are cleared after recording, so a later selection cannot reuse
            // a stale source.
            RemoveVariable("ServiceSourceStatistic");
            RemoveVariable("ServiceSourceStatisticButtonId");
            RemoveVariable("ServiceSourceStatisticGroupId");
        }
    }

    public void AddVariable(string name, object value)
    {
        lock (_lock)
        {
            if (Variables.ContainsKey(name))
            {
                Variables[name] = value;
                return;
            }

            Variables.Add(name, value);
        }
    }

    public void ClearVariables()
    {
        lock (_lock)
        {
            Variables.Clear();
        }
    }

    /// <summary>
    /// A null value matches any stored value. Otherwise object Equals is used, so a stored boxed
    /// int 5 does not match a long 5.
    /// </summary>
    public bool HasVariable(string name, object? value = null)
    {
        if (Variables.TryGetValue(name, out var stored))
        {
            return value is null || Equals(value, stored);
        }

        return false;
    }

    /// <summary>
    /// Queued on the thread pool without waiting for it, and not gated by EnableServicesStatistic.
    /// </summary>
    public void IncreaseNumberOfPayments(IEnumerable<long> serviceStatisticIds)
    {
        Task.Run(async () =>
        {
            await StatisticManager.IncreaseNumberOfPaymentsAsync(serviceStatisticIds);
        });
    }

    public void RemoveVariable(string name)
    {
        lock (_lock)
        {
            Variables.Remove(name);
        }
    }

    /// <summary>
    /// Creates or updates one counter row for each (type, object, accounting period).
    /// </summary>
    private async Task SaveStatisticEventAsync(StatisticEventArgs args, CancellationToken token = default)
    {
        try
        {
            var statisticType = await StatisticManager.GetStatisticTypeAsync(args.TypeID,token);
            // If the type id is unknown to the store, the event is dropped silently.
            if (statisticType is null) return;

            var accountDate = GetAccountingDate(statisticType);
            var statistic = await StatisticManager.GetKioskStatisticAsync(statisticType.Id, args.ObjectID, accountDate, token);

            // The row already exists for this period, so the new value goes into it instead of
            // adding a second row.
            if (statistic is not null)
            {
                await StatisticManager.UpdateKioskStatisticAsync(statistic.KioskStatisticId, args.Value, token);
                return;
            }
            
            // A new row starts with count 1 and the event's value, and is flagged as still waiting
            // to be sent.
            var newStatistic = new Galdelin.Kiosk.Data.Model.Statistic.KioskStatistic
            {
                StatisticTypeId = statisticType.Id,
                AccountingDate =  accountDate,
                NeedToSend = true,
                StatisticObjectId = args.ObjectID,
                StatisticValue = args.Value,
                StatisticCount = 1
            };
           await StatisticManager.InsertKioskStatisticAsync(newStatistic);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Помилка врахування статистики. Дані: type={args.TypeID}, object={args.ObjectID}, value={args.Value}");
        }
    }
    
    /// <summary>
    /// Rounds the current local time down to the start of the type's period. Unlisted period values
    /// return the time unchanged.
    /// </summary>
    public DateTime GetAccountingDate(Data.Model.Statistic.StatisticTypes statisType)
    {
        var accountDate = DateTime.Now;
       
        switch ((StatisticGroupPeriodType)statisType.GroupingPeriodType)
        {
            case StatisticGroupPeriodType.Day:
                accountDate = accountDate.Date;
                break;
            case StatisticGroupPeriodType.Hour:
                // For example, 14:37:25.4 loses 25.4 seconds and then 37 minutes, which gives 14:00.
                accountDate = accountDate.AddTicks(-(accountDate.Ticks % TimeSpan.TicksPerMinute));
                accountDate = accountDate.AddMinutes(-accountDate.Minute);
                break;
            case StatisticGroupPeriodType.Minute:
                accountDate = accountDate.AddTicks(-(accountDate.Ticks % TimeSpan.TicksPerMinute));
                break;
            case StatisticGroupPeriodType.Week:
                accountDate = accountDate.Date;
                // day counts the days since Monday, so weeks start on Monday. For example, a
                // Thursday gives 3 and moves back to that Monday.
                int day = 0;
                switch (accountDate.DayOfWeek)
                {
                    case DayOfWeek.Tuesday:
                        day = 1;
                        break;
                    case DayOfWeek.Wednesday:
                        day = 2;
                        break;
                    case DayOfWeek.Thursday:
                        day = 3;
                        break;
                    case DayOfWeek.Friday:
                        day = 4;
                        break;
                    case DayOfWeek.Saturday:
                        day = 5;
                        break;
                    case DayOfWeek.Sunday:
                        day = 6;
                        break;
                    default:
                        break;
                }
                accountDate = accountDate.AddDays(-day);
                break;
            case StatisticGroupPeriodType.Month:
                // For example, the 17th gives AddDays(-16), which is the 1st of the month at
                // midnight.
                accountDate = accountDate.Date.AddDays(-accountDate.Day + 1);
                break;
        }

        return accountDate;
    }
}
