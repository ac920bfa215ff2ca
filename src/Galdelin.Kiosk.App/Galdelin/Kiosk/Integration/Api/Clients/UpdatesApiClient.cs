/*
 * Wraps the kiosk update server's HTTP endpoints as typed async calls. Each call builds a relative
 * route with GetUrl, adds any Query parameters, sends it on the HttpClient inherited from
 * BaseClient, and turns the reply into a business object. Replies are read in three ways: plain
 * JSON through ReadJsonAsync; archived payloads, either as a JSON byte array unpacked with
 * ExtractObject or ArchiverSerializer, or directly through ReadArchiveAsync; and the BaseClient
 * helpers GetAsync and GetAndCheckResponseAsync. Uploads send JSON or archived bytes and then call
 * EnsureSuccessStatusCode, so a non-success status throws HttpRequestException. Every method
 * passes its cancellation token to the request it sends.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Data.BusinessObjects.Commands;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Microsoft.Extensions.DependencyInjection;
using Garvifen.Common.BusinessObjects;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Bigmir;
using Garvifen.BusinessObjects.Bills;
using ButtonType = Garvifen.BusinessObjects.Kiosk.KioskButtonType;
using Garvifen.BusinessObjects.CellData;
using Garvifen.BusinessObjects.Files;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.KioskApi;
using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update;
using Garvifen.BusinessObjects.PlayList;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects.SoftwareVersion;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.User;

namespace Galdelin.Kiosk.Integration.Api.Clients;

/// <summary>
/// Declares no fields, so the methods share only what BaseClient exposes, such as HttpClient, and
/// no call depends on another having run first; the constructor parameters are passed through to
/// BaseClient unchanged.
/// </summary>
internal class UpdatesApiClient(
    IServiceProvider serviceProvider,
    IHttpClientFactory httpClientFactory,
    IApiClientUrlService apiClientUrlService,
    HttpClient httpClient)
    : BaseClient(serviceProvider, httpClientFactory, apiClientUrlService, httpClient), IUpdatesApiClient
{
    /// <summary>
    /// Names IUpdatesApiClient as the interface this client serves; BaseClient reads the override.
    /// </summary>
    protected override Type ClientInterfaceType => typeof(IUpdatesApiClient);

    public async Task<DateTime> GetServerTimeAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/SynchronizeTime".GetUrl();

        var response = await HttpClient.GetAsync(requestUrl, cancellationToken);

        // The server's clock comes back as a JSON DateTime and is returned as deserialized, with
        // no local adjustment.
        return await response.ReadJsonAsync<DateTime>(cancellationToken);
    }

    public async Task UpdateSoftwareVersionAsync(string version, CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/UpdateSoftwareVersion".GetUrl();

        var model = new SoftwareVersion { Version = version };

        var response = await HttpClient.PostAsJsonAsync(requestUrl, model, cancellationToken);

        // Without this check a rejected version report would pass silently, because the response
        // is otherwise discarded.
        response.EnsureSuccessStatusCode();
    }

    public async Task UpdateCellDataAsync(CellData cellData, CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/UpdateCell".GetUrl();

        var response = await HttpClient.PostAsJsonAsync(requestUrl, cellData, cancellationToken);

        response.EnsureSuccessStatusCode();
    }

    public async Task<PlannedConnectResult> DoPlannedConnectAsync(PlannedConnectArgs connectData,
        CancellationToken cancellationToken = default)
    {
        // This is the only route here under v2.0; the rest use v1.0.
        var requestUrl = "v2.0/Kiosk/Update/DoPlannedConnect".GetUrl();

        var responseMessage = await HttpClient.PostAsJsonAsync(requestUrl, connectData, cancellationToken);

        // No explicit status check is made here, so how a failed reply is handled rests on
        // ReadJsonAsync.
        return await responseMessage.ReadJsonAsync<PlannedConnectResult>(cancellationToken);
    }

    public async Task<int> GetCommandsCountAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/CommandsCount".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<int>(cancellationToken);
    }

    /// <summary>
    /// Returns one KioskCommand per call. Its status is later posted back through
    /// UpdateCommandAsync, with GetCommandsCountAsync reporting how many are waiting.
    /// </summary>
    public async Task<KioskCommand> GetCommandAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/Command".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<KioskCommand>(cancellationToken);
    }

    public async Task UpdateCommandAsync(KioskCommand command, X509Certificate2 overrideCertificate = null,
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/CommandStatus".GetUrl();

        // The optional certificate, which may be null, is passed unchanged to
        // PostAsJsonWithCertificateAsync; only this upload takes one.
        var response = await HttpClient.PostAsJsonWithCertificateAsync(requestUrl, command, overrideCertificate,
            cancellationToken);

        response.EnsureSuccessStatusCode();
    }

    public async Task<IEnumerable<ServiceInfo>> GetServicesAsync(
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ServicesInfo".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<ServiceInfo>>(cancellationToken);
    }

    public async Task<ServiceInfo> GetServiceAsync(int serviceId, CancellationToken cancellationToken = default)
    {
        // The service id goes in the servId query parameter, for example servId=42 for service 42.
        var requestUrl = "v1.0/Kiosk/Update/ServicesInfoItemZip"
            .GetUrl()
            .Query("servId", serviceId);

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        // The reply is read in two stages: the JSON body holds a byte array, and ExtractObject
        // unpacks that archive into the ServiceInfo.
        var bytes = await responseMessage.ReadJsonAsync<byte[]>(cancellationToken);

        return bytes.ExtractObject<ServiceInfo>();
    }

    public async Task<IEnumerable<ServiceInfoHash>> GetServiceHashesAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ServicesInfoHashZip".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        var bytes = await responseMessage.ReadJsonAsync<byte[]>(cancellationToken);

        // Same two-stage read as GetServiceAsync, but the whole hash list comes in one archive.
        return bytes.ExtractObject<IEnumerable<ServiceInfoHash>>();
    }

    public async Task<IList<ServiceInfoHash>> GetServicesInfoHashZipAsync(GetServicesInfoHashArgs args,
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ServicesInfoHashZip/ServicesInfoHashByServices".GetUrl();

        // Unlike the GET hash call, this one POSTs the args that choose which services to hash.
        var responseMessage = await HttpClient.PostAsJsonAsync(requestUrl, args, cancellationToken);

        var bytes = await responseMessage.ReadJsonAsync<byte[]>(cancellationToken);

        // Unpacking into a concrete List lets the result satisfy the IList return type, which the
        // IEnumerable overload above does not promise.
        return bytes.ExtractObject<List<ServiceInfoHash>>();
    }

    public async Task<IEnumerable<ButtonInfo>> GetButtonsAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ButtonsInfo".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<ButtonInfo>>(cancellationToken);
    }

    public async Task<ButtonInfo> GetButtonInfoZipAsync(int buttonId, CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ButtonsInfo/GetButtonInfo/Zip"
            .GetUrl()
            .Query("buttonId", buttonId);

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        // ReadArchiveAsync reads the archive straight from the response rather than first reading
        // JSON bytes as GetServiceAsync does. Keep each endpoint paired with the reader it uses
        // now.
        return await responseMessage.ReadArchiveAsync<ButtonInfo>(cancellationToken);
    }

    public async Task<IEnumerable<ButtonHash>> GetButtonHashesAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ButtonsInfo/GetButtonsHashes/Zip"
            .GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        // Button hashes use the same direct archive read as GetButtonInfoZipAsync.
        return await responseMessage.ReadArchiveAsync<IEnumerable<ButtonHash>>(cancellationToken);
    }

    public async Task<IEnumerable<ButtonType>> GetButtonTypesAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/ButtonsType".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<ButtonType>>(cancellationToken);
    }

    public async Task<IEnumerable<StatisticType>> GetStatisticTypesAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/StatisticsTypes".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<StatisticType>>(cancellationToken);
    }

    public async Task<IEnumerable<User>> GetUsersAsync(CancellationToken cancellationToken = default)
    {
        // Users are fetched from the Setting route, not the Update route that most calls here use.
        var requestUrl = "v1.0/Kiosk/Setting/User".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<User>>(cancellationToken);
    }

    public async Task<Garvifen.BusinessObjects.Kiosk.Kiosk> GetKioskAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/KioskInfo".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<Garvifen.BusinessObjects.Kiosk.Kiosk>(cancellationToken);
    }

    public async Task<IEnumerable<PlayListItem>> GetPlaylistAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/PlayList".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<PlayListItem>>(cancellationToken);
    }

    public async Task<IEnumerable<BigmirCurrencyRate>> GetCurrencyRatesAsync(
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/GetCurrencyRates".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<BigmirCurrencyRate>>(cancellationToken);
    }

    public async Task<IEnumerable<BigmirNews>> GetNewsAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/News".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<BigmirNews>>(cancellationToken);
    }

    public async Task<IEnumerable<BigmirWeather>> GetWeatherAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/Weather".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<BigmirWeather>>(cancellationToken);
    }

    public async Task<SmtpSettings> GetSMTPSettingsAsync(CancellationToken cancellationToken = default)
    {
        // SMTP settings also come from the Setting route.
        var requestUrl = "v1.0/Kiosk/Setting/SmtpClient".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<SmtpSettings>(cancellationToken);
    }

    public async Task<IEnumerable<Address>> GetAddressesAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/AddressTable".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<Address>>(cancellationToken);
    }

    public async Task<IEnumerable<ServicePageLangParam>> GetLanguagesAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/Languages".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<ServicePageLangParam>>(cancellationToken);
    }

    public async Task<IDictionary<string, string>> GetKioskInfoAsync(CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/KioskInfoList".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        // Returned as the server's flat key/value map; no key is checked or required here.
        return await responseMessage.ReadJsonAsync<IDictionary<string, string>>(cancellationToken);
    }

    public async Task<IEnumerable<Garvifen.BusinessObjects.Kiosk.Kiosk>> GetNearbyKiosksAsync(bool approximateCoordinate,
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/KioskListForSite"
            .GetUrl()
            .Query("approxCoordinates", approximateCoordinate);

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<Garvifen.BusinessObjects.Kiosk.Kiosk>>(cancellationToken);
    }

    public async Task<IEnumerable<BillAcceptInfo>> GetBillAcceptInfosAsync(
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/BillAcceptInfos".GetUrl();

        var responseMessage = await HttpClient.GetAsync(requestUrl, cancellationToken);

        return await responseMessage.ReadJsonAsync<IEnumerable<BillAcceptInfo>>(cancellationToken);
    }

    public async Task SendLogsAsync(int commandId, string fileName, byte[] data, CancellationToken cancellationToken = default)
    {
        // The command id travels in the id query parameter, tying the uploaded log to the command
        // that asked for it.
        var requestUrl = "v1.0/kiosk/update/logs/save".GetUrl()
            .Query("id", commandId);

        // The raw log bytes are archived before upload, so the server receives the archive rather
        // than the original bytes.
        var archivedData = data.ArchiveObject();

        using var content = new MultipartFormDataContent();

        var zipFileContent = new ByteArrayContent(archivedData);

        zipFileContent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");

        // fileName serves as both the form-field name and the file name of the single part.
        content.Add(zipFileContent, fileName, fileName);

        // A hand-built request message carries the multipart body; the content is disposed by the
        // using declaration only after SendAsync has completed.
        var message = new HttpRequestMessage(HttpMethod.Post, requestUrl)
        {
            Content = content
        };

        var response = await HttpClient.SendAsync(message, cancellationToken);

        // An upload the server rejects throws here instead of returning normally.
        response.EnsureSuccessStatusCode();
    }

    public async Task SendKioskCommand(SendGenKioskCommandsArgs args, CancellationToken cancellationToken = default)
    {
        var requestUrl = "/v1.0/Kiosk/Update/SendKioskCommand/Zip".GetUrl();

        // The args are archived first, and the resulting byte array is what gets posted as the
        // JSON body, not the args object itself.
        var archivedData = args.ArchiveObject();

        var response = await HttpClient.PostAsJsonAsync(requestUrl, archivedData, cancellationToken);

        response.EnsureSuccessStatusCode();
    }

    public async Task<KioskApiResult<GeveldeNixMethodsResponse>> GeveldeNixMethodsAsync(string posSerial,
        CancellationToken cancellationToken = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/PaymentMethods/Types"
            .GetUrl()
            .Query("posSerial", posSerial);
        
        // GetAndCheckResponseAsync returns a KioskApiResult wrapper, so callers receive the
        // wrapper around GeveldeNixMethodsResponse rather than the bare response. The POS serial
        // is sent as the posSerial query value.
        return await GetAndCheckResponseAsync<GeveldeNixMethodsResponse>(requestUrl, cancellationToken: cancellationToken);
    }

    public async Task<IEnumerable<PaymentDetailsDictionaryInfo>> GetDetailsDictionaryAsync(CancellationToken token = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/PaymentDetailsDictionary"
            .GetUrl();

        // GetAsync, unlike GetAndCheckResponseAsync, hands back the payload type directly with no
        // KioskApiResult wrapper.
        return await GetAsync<IEnumerable<PaymentDetailsDictionaryInfo>>(requestUrl, cancellationToken: token);
    }
    
    public async Task<IEnumerable<string>> GetBlacklistDetailsDictionaryAsync(CancellationToken token = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/PaymentDetailsDictionary/Blacklist"
            .GetUrl();

        // The blacklist arrives as a plain list of strings.
        return await GetAsync<IEnumerable<string>>(requestUrl, cancellationToken: token);
    }
    
    public async Task<GetVirtualTokensBinsListResponse> GetVirtualTokensBinsListResponseZipAsync(string tokensHash,
        CancellationToken token = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/KioskInfoList/VirtualTokensBinsListZip"
            .GetUrl()
            .Query("tokensHash", tokensHash);

        var bytes = await GetAsync<byte[]>(requestUrl, cancellationToken: token);

        // Here the archive is unpacked through an explicitly built ArchiverSerializer for the
        // response type, rather than through the ExtractObject extension used elsewhere.
        return new ArchiverSerializer<GetVirtualTokensBinsListResponse>().ExtractObject(bytes);
    }
    
    public async Task<KioskApiResult<GetMultimediaResponse>> GetMultimediaAsync(CancellationToken token = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/Multimedia".GetUrl();
        
        // Multimedia uses the same wrapped KioskApiResult path as payment methods.
        return await GetAndCheckResponseAsync<GetMultimediaResponse>(requestUrl, cancellationToken: token);
    }

    public async Task<TerminalAd> GetAdAsync(int adId, CancellationToken token = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/Ad"
            .GetUrl()
            .Query("adId", adId);

        // The ad id goes in the adId query parameter, and the TerminalAd is read as plain JSON.
        var responseMessage = await HttpClient.GetAsync(requestUrl, token);

        return await responseMessage.ReadJsonAsync<TerminalAd>(token);
    }

    public async Task SendKioskConfigAsync(ConfigFile configFile, CancellationToken token = default)
    {
        var requestUrl = "v1.0/Kiosk/Update/KioskConfig/SendKioskConfig".GetUrl();

        // The config file is archived and then posted as a JSON byte array, the same way
        // SendKioskCommand sends its args.
        var archivedData = configFile.ArchiveObject();

        var response = await HttpClient.PostAsJsonAsync(requestUrl, archivedData, token);

        // Failure to store the config surfaces as HttpRequestException from this check.
        response.EnsureSuccessStatusCode();
    }
}
