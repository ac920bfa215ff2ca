/*
 * Client contract for pulling configuration and content from the back-office server and pushing
 * kiosk state back: server time, software version, cell data, planned connects, commands,
 * services, buttons, users, playlists, news, addresses, languages, payment methods, dictionaries,
 * multimedia and ads. Every call takes an optional cancellation token, named cancellationToken on
 * most methods and token on a few.
 */
using Galdelin.Kiosk.Data.BusinessObjects.Commands;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Bigmir;
using Garvifen.BusinessObjects.Bills;
using ButtonType = Garvifen.BusinessObjects.Kiosk.KioskButtonType;
using Garvifen.BusinessObjects.CellData;
using Garvifen.BusinessObjects.Files;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.PlayList;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.Common.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.User;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IUpdatesApiClient
    {
        Task<DateTime> GetServerTimeAsync(CancellationToken cancellationToken = default);

        Task UpdateSoftwareVersionAsync(string version, CancellationToken cancellationToken = default);

        Task UpdateCellDataAsync(CellData cellData, CancellationToken cancellationToken = default);

        Task<PlannedConnectResult> DoPlannedConnectAsync(PlannedConnectArgs connectData, CancellationToken cancellationToken = default);

        /// <summary>
        /// GetCommandAsync returns a single KioskCommand per call, with GetCommandsCountAsync
        /// returning an int count beside it.
        /// </summary>
        Task<int> GetCommandsCountAsync(CancellationToken cancellationToken = default);

        Task<KioskCommand> GetCommandAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// overrideCertificate is optional and defaults to null; it comes before the cancellation
        /// token, so callers passing only a token must name that argument.
        /// </summary>
        Task UpdateCommandAsync(KioskCommand command, X509Certificate2 overrideCertificate = null, CancellationToken cancellationToken = default);

        Task<IEnumerable<ServiceInfo>> GetServicesAsync(CancellationToken cancellationToken = default);

        Task<ServiceInfo> GetServiceAsync(int serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Service hashes come back here as a sequence, and from GetServicesInfoHashZipAsync as an
        /// IList selected by its args.
        /// </summary>
        Task<IEnumerable<ServiceInfoHash>> GetServiceHashesAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<ButtonInfo>> GetButtonsAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<ButtonType>> GetButtonTypesAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<StatisticType>> GetStatisticTypesAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<User>> GetUsersAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Inside this namespace a bare Kiosk would resolve to the enclosing Kiosk namespace, so
        /// the type is written with its full path.
        /// </summary>
        Task<Garvifen.BusinessObjects.Kiosk.Kiosk> GetKioskAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<PlayListItem>> GetPlaylistAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<BigmirCurrencyRate>> GetCurrencyRatesAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<BigmirNews>> GetNewsAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<BigmirWeather>> GetWeatherAsync(CancellationToken cancellationToken = default);

        Task<SmtpSettings> GetSMTPSettingsAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<Address>> GetAddressesAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<ServicePageLangParam>> GetLanguagesAsync(CancellationToken cancellationToken = default);

        Task<IDictionary<string, string>> GetKioskInfoAsync(CancellationToken cancellationToken = default);

        Task<IEnumerable<Garvifen.BusinessObjects.Kiosk.Kiosk>> GetNearbyKiosksAsync(bool approximateCoordinate, CancellationToken cancellationToken = default);

        Task<IEnumerable<BillAcceptInfo>> GetBillAcceptInfosAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Log upload ties a file name and raw bytes to a command id.
        /// </summary>
        Task SendLogsAsync(int commandId, string fileName, byte[] data, CancellationToken cancellationToken = default);

        /// <summary>
        /// SendKioskCommand lacks the Async suffix but returns a Task like the rest, so it is
        /// awaited the same way.
        /// </summary>
        Task SendKioskCommand(SendGenKioskCommandsArgs args, CancellationToken cancellationToken = default);

        /// <summary>
        /// Payment methods are keyed by a POS serial string and wrapped in KioskApiResult, as is
        /// the multimedia result below.
        /// </summary>
        Task<KioskApiResult<GeveldeNixMethodsResponse>> GeveldeNixMethodsAsync(string posSerial,
            CancellationToken cancellationToken = default);

        Task<IEnumerable<PaymentDetailsDictionaryInfo>> GetDetailsDictionaryAsync(CancellationToken token = default);

        Task<IEnumerable<string>> GetBlacklistDetailsDictionaryAsync(CancellationToken token = default);

        Task<IList<ServiceInfoHash>> GetServicesInfoHashZipAsync(GetServicesInfoHashArgs args,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a tokensHash string and returns its response object directly, without a
        /// KioskApiResult wrapper.
        /// </summary>
        Task<GetVirtualTokensBinsListResponse> GetVirtualTokensBinsListResponseZipAsync(string tokensHash, CancellationToken token = default);

        Task<KioskApiResult<GetMultimediaResponse>> GetMultimediaAsync(CancellationToken token = default);

        /// <summary>
        /// Button hashes for all buttons sit beside a per-id ButtonInfo fetch, mirroring the
        /// service hash and service calls.
        /// </summary>
        Task<IEnumerable<ButtonHash>> GetButtonHashesAsync(CancellationToken cancellationToken = default);

        Task<ButtonInfo> GetButtonInfoZipAsync(int buttonId, CancellationToken cancellationToken = default);
        Task SendKioskConfigAsync(ConfigFile configFile, CancellationToken token = default);
        Task<TerminalAd> GetAdAsync(int adId, CancellationToken token = default);
    }
}
