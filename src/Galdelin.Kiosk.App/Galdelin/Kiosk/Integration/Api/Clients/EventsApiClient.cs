/*
 * Posts kiosk event data to fixed relative endpoints of the central API, with one method per kind
 * of payload. Every method builds its URL from a relative path through the GetUrl extension and
 * sends the payload as a JSON POST on the HttpClient held by BaseClient. It then calls
 * EnsureSuccessStatusCode, so a non-success status reaches the caller as an HttpRequestException
 * rather than as a return value. The bulk event-log and service-statistic methods first pass their
 * collection through ArchiverSerializer.ArchiveObject and post that result instead of the raw
 * list. The class keeps no state of its own beyond what it inherits.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Event;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.Common.BusinessObjects;

namespace Galdelin.Kiosk.Integration.Api.Clients
{
    internal class EventsApiClient : BaseClient, IEventsApiClient
    {
        /// <summary>
        /// Overrides BaseClient's member to report IEventsApiClient as the interface this client
        /// serves.
        /// </summary>
        protected override Type ClientInterfaceType => typeof(IEventsApiClient);

        /// <summary>
        /// Adds nothing of its own; all four dependencies go straight to BaseClient.
        /// </summary>
        public EventsApiClient(
            IServiceProvider serviceProvider,
            IHttpClientFactory httpClientFactory,
            IApiClientUrlService apiClientUrlService,
            HttpClient httpClient)
            : base(serviceProvider, httpClientFactory, apiClientUrlService, httpClient)
        {

        }

        public async Task SendLogAsync(EventLog eventLog, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/NewEventLogEntry".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, eventLog, token);
            // Throws HttpRequestException on any non-success status; otherwise the response body
            // is ignored.
            response.EnsureSuccessStatusCode();
        }

        public async Task SendLogsAsync(IEnumerable<EventLog> eventLogs, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/NewEventLog/Zip".GetUrl();
            // The request body is the JSON form of whatever ArchiveObject returns, not the log
            // sequence itself, so the receiving endpoint gets the archived representation rather
            // than a plain array of entries.
            var archivedLogs = ArchiverSerializer.ArchiveObject(eventLogs);
            var response = await HttpClient.PostAsJsonAsync(url, archivedLogs, token);
            response.EnsureSuccessStatusCode();
        }

        public async Task UpdateDeviceAsync(KioskDevices devices, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/KioskDevicesChanged".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, devices, token);
            response.EnsureSuccessStatusCode();
        }

        public async Task UpdateTrafficAsync(KioskTraffic traffic, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/NewKioskTraffic".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, traffic, token);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Posts the whole statistics collection in one request without archiving, unlike
        /// SendLogsAsync and SendServiceStatisticAsync.
        /// </summary>
        public async Task UpdateStatisticAsync(IEnumerable<KioskStatistics> statistics, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/NewTerminalStatistics".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, statistics, token);
            response.EnsureSuccessStatusCode();
        }

        public async Task SendLocksAsync(IEnumerable<KioskLosk> locks, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/NotClosedKioskLocks".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, locks, token);
            response.EnsureSuccessStatusCode();
        }

        public async Task SendSurveyDataAsync(IEnumerable<SurveyVoteData> surveyData, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/SaveVotingStatistic".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, surveyData, token);
            response.EnsureSuccessStatusCode();
        }

        public async Task UpdateConnectionHistoryAsync(ConnectionSettingsConfig connectionData, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/SaveConfigConnectionHistory".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, connectionData, token);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Follows the same archive-then-post pattern as SendLogsAsync, under the ServiceStatistic
        /// Zip path.
        /// </summary>
        public async Task SendServiceStatisticAsync(List<Garvifen.BusinessObjects.Statistic.ServiceStatistic> serviceStatistics, CancellationToken token)
        {
            var url = "v1.0/Kiosk/Event/ServiceStatistic/Zip".GetUrl();
            var archivedLogs = ArchiverSerializer.ArchiveObject(serviceStatistics);
            var response = await HttpClient.PostAsJsonAsync(url, archivedLogs, token);
            response.EnsureSuccessStatusCode();
        }

        public async Task SendBillReturnHistory(List<Garvifen.BusinessObjects.Bills.ReturnBillToHistory> returnBillToHistory, CancellationToken token)
        {
            // Unlike every other method here, this one targets the Kiosk/Update route rather than
            // Kiosk/Event.
            var url = "v1.0/Kiosk/Update/SendReturnBillToHistory".GetUrl();
            var response = await HttpClient.PostAsJsonAsync(url, returnBillToHistory, token);
            response.EnsureSuccessStatusCode();
        }
    }
}
