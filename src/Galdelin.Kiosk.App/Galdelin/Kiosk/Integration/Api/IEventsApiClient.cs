/*
 * Upload-only client for logs, device and traffic state, statistics, locks, survey votes,
 * connection history and bill return history; every call returns a bare Task, so failures reach
 * callers only as faulted tasks.
 */
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.Common.BusinessObjects;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Bills;
using Garvifen.BusinessObjects.Statistic;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IEventsApiClient
    {
        Task SendLogAsync(EventLog eventLog, CancellationToken token = default);

        /// <summary>
        /// The batch form accepts any sequence of logs, beside the single-log call above.
        /// </summary>
        Task SendLogsAsync(IEnumerable<EventLog> eventLogs, CancellationToken token = default);

        Task UpdateDeviceAsync(KioskDevices devices, CancellationToken token = default);

        Task UpdateTrafficAsync(KioskTraffic traffic, CancellationToken token = default);

        Task UpdateStatisticAsync(IEnumerable<KioskStatistics> statistics, CancellationToken token = default);

        Task SendLocksAsync(IEnumerable<KioskLosk> locks, CancellationToken token = default);

        Task SendSurveyDataAsync(IEnumerable<SurveyVoteData> surveyData, CancellationToken token = default);

        Task UpdateConnectionHistoryAsync(ConnectionSettingsConfig connectionData, CancellationToken token = default);
        /// <summary>
        /// Unlike the other methods, these two take a mandatory cancellation token and a concrete
        /// List rather than any sequence.
        /// </summary>
        Task SendServiceStatisticAsync(List<ServiceStatistic> serviceStatistics, CancellationToken token);
        Task SendBillReturnHistory(List<ReturnBillToHistory> returnBillToHistory, CancellationToken token);
    }
}
