/*
 * Calls the back office's client phone-number verification routes: a plain request, a zipped
 * variant, and UpdateUsedCns. Each method posts JSON through the inherited HttpClient.
 * EnsureSuccessStatusCode then throws HttpRequestException on any non-success status before
 * ReadJsonAsync reads the typed reply. The class keeps no state of its own, so the calls can be
 * made in any order from this side.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification;
using Garvifen.BusinessObjects.NonCashPayments;

namespace Galdelin.Kiosk.Integration.Api.Clients;

internal class PhoneNumberVerificationClient(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, IApiClientUrlService apiClientUrlService, HttpClient httpClient) : BaseClient(serviceProvider, httpClientFactory, apiClientUrlService, httpClient), IPhoneNumberVerificationClient
{
    protected override Type ClientInterfaceType => typeof(IPhoneNumberVerificationClient);

    /// <summary>
    /// Sends the arguments as they are, while the Zip variant below carries the same InValidateArgs
    /// in archived form.
    /// </summary>
    public async System.Threading.Tasks.Task<OutValidateArgs> PhoneNumberVerificationRequest(InValidateArgs inRequestArgs,
        CancellationToken token = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/ClientVerification/PhoneNumberVerification");
        var response = await HttpClient.PostAsJsonAsync(url, inRequestArgs, token);
        response.EnsureSuccessStatusCode();
        return await response.ReadJsonAsync<OutValidateArgs>(token);
    }

    public async Task<OutValidateArgs> PhoneNumberVerificationRequestZip(InValidateArgs inRequestArgs,
        CancellationToken token = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/ClientVerification/PhoneNumberVerification/Zip");

        // The arguments are archived into a byte array, which is posted as the JSON body; the
        // reply is still read as plain OutValidateArgs rather than extracted from an archive.
        var request = ArchiverSerializer.ArchiveObject(inRequestArgs);

        var response = await HttpClient.PostAsJsonAsync(url, request, token);
        response.EnsureSuccessStatusCode();
        return await response.ReadJsonAsync<OutValidateArgs>(token);
    }

    public async Task<UpdateUsedCnsReponse> UpdateUsedCns(UpdateUsedCnsRequest request, CancellationToken token = default)
    {
        // Posts the UpdateUsedCnsRequest as given and returns the typed reply, with no archiving.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/ClientVerification/PhoneNumberVerification/UpdateUsedCns");

        var response = await HttpClient.PostAsJsonAsync(url, request, token);
        response.EnsureSuccessStatusCode();
        return (await response.ReadJsonAsync<UpdateUsedCnsReponse>(token));
    }
}
