/*
 * Exchanges service card data with the central server: it registers a card, downloads the card
 * list for a given version, looks cards up by hash and fetches the pepper. Registration and the
 * card list travel as archives, written with ArchiverSerializer and read back with
 * ReadArchiveAsync. Lookup and pepper use plain JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.User;

namespace Galdelin.Kiosk.Integration.Api.Clients;

internal class ServiceCardApiClient(
    IServiceProvider serviceProvider,
    IHttpClientFactory httpClientFactory,
    IApiClientUrlService apiClientUrlService,
    HttpClient httpClient)
    : BaseClient(serviceProvider, httpClientFactory, apiClientUrlService, httpClient),
      IServiceCardApiClient
{
    protected override Type ClientInterfaceType => typeof(IServiceCardApiClient);

    public async Task SendRegistrationAsync(
        ServiceCardRegistration registration,
        CancellationToken cancellationToken = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Setting/ServiceCard/Register/Zip");

        // The registration is archived before sending, and the archive itself is posted as the
        // JSON body.
        var archivedBytes = ArchiverSerializer.ArchiveObject(registration);

        var response = await HttpClient.PostAsJsonAsync(url, archivedBytes, cancellationToken);
        // Nothing is read back; a non-success status makes EnsureSuccessStatusCode throw
        // HttpRequestException to the caller.
        response.EnsureSuccessStatusCode();
    }

    public async Task<ServiceCardListResponse> GetCardsAsync(
        string version,
        CancellationToken cancellationToken = default)
    {
        // The query key comes from nameof(version), so renaming the parameter also renames the key
        // the server receives.
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Setting/ServiceCard/Zip")
            .Query(nameof(version), version);

        var response = await HttpClient.GetAsync(url, cancellationToken);
        var archive = await response.ReadArchiveAsync<ServiceCardListResponse>(cancellationToken);

        return archive;
    }

    public async Task<List<ServiceCardInfo>> LookupAsync(string cardHash, CancellationToken cancellationToken = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Setting/ServiceCard/Lookup");

        // The hash goes in the POST body, not in the URL.
        var request = new ServiceCardLookupRequest { CardHash = cardHash };

        var response = await HttpClient.PostAsJsonAsync(url, request, cancellationToken);
        var items = await response.ReadJsonAsync<List<ServiceCardInfo>>(cancellationToken);

        return items;
    }

    public async Task<string> GetPepperAsync(CancellationToken cancellationToken = default)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Setting/ServiceCard/Pepper");
        var response = await HttpClient.GetAsync(url, cancellationToken);
        var dto = await response.ReadJsonAsync<ServiceCardPepperResponse>(cancellationToken);
        // Returns null when the reply deserializes to null, instead of throwing.
        return dto?.Pepper;
    }
}
