/*
 * The usage statistics tables: statistic types, kiosk counters per period and the service
 * transitions counted toward payments.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Model.Statistic;

namespace Interfaces.DB
{
    /// <summary>
    /// Every member is async and takes an optional cancellation token.
    /// </summary>
    public interface IDBStatisticManager
    {
        Task UpdateStatisticsTypesAsync(List<StatisticTypes> info, CancellationToken token = default);
        Task<StatisticTypes> GetStatisticTypeAsync(int typeId, CancellationToken token = default);
        /// <summary>
        /// A counter is found by statistic type, an object id that may be null, and the accounting
        /// time. UpdateKioskStatisticAsync then works on a counter by its id, while
        /// InsertKioskStatisticAsync stores a new KioskStatistic.
        /// </summary>
        Task<KioskStatistic> GetKioskStatisticAsync(int statisticTypeId, int? objId, DateTime accountingTime, CancellationToken token = default);
        Task UpdateKioskStatisticAsync(int kioskStatisticId, decimal addStatisticValue, CancellationToken token = default);
        Task InsertKioskStatisticAsync(KioskStatistic kioskStatistic, CancellationToken token = default);
        /// <summary>
        /// Returns a long id. IncreaseNumberOfPaymentsAsync takes a sequence of such ids. buttonId
        /// and servGroupId are optional and default to null.
        /// </summary>
        Task<long> AddServiceStatisticAsync(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false, CancellationToken token = default);
        Task IncreaseNumberOfPaymentsAsync(IEnumerable<long> serviceStatisticIds, CancellationToken token = default);
    }
}
