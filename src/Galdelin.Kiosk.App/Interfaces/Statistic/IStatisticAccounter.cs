/*
 * Records kiosk statistics: counters by type and object, service visits with the screen they came
 * from, and a set of named variables. Each record call has a blocking and an async form with the
 * same parameters, and the async form adds a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Statistic;

namespace Interfaces.Statistic
{
    public interface IStatisticAccounter
    {
        /// <summary>
        /// The dictionary itself is exposed, so callers can change it without going through
        /// AddVariable or RemoveVariable.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> Variables { get; }
        void Add(StatisticTypes type, int objectId, decimal value = 0);
        Task AddAsync(StatisticTypes type, int objectId, decimal value = 0, CancellationToken token = default);
        void Add(StatisticEventArgs args);
        Task AddAsync(StatisticEventArgs args, CancellationToken token = default);
        /// <summary>
        /// addedStatistic, when given, receives a long, the same type as the ids that
        /// IncreaseNumberOfPayments takes.
        /// </summary>
        void AddServiceStatistic(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false, System.Func<long, Task> addedStatistic = null);
        Task AddServiceStatisticAsync(ServiceStatisticType transitionFrom, int servId, int? buttonId = null, int? servGroupId = null, bool isMultiContext = false, System.Func<long, Task> addedStatistic = null, CancellationToken token = default);
        void AddServiceStatistic(int servId, bool isMultiContext = false, System.Func<long, Task> addedStatistic = null);
        Task AddServiceStatisticAsync(int servId, bool isMultiContext = false, System.Func<long, Task> addedStatistic = null, CancellationToken token = default);
        void AddVariable(string name, object value);
        void RemoveVariable(string name);
        bool HasVariable(string name, object value = null);
        void ClearVariables();
        void IncreaseNumberOfPayments(IEnumerable<long> serviceStatisticIds);
    }
}
