/*
 * Delivers a payout to the back office through the base PostAsJsonAsync. One method sends the
 * Payout object itself to the v1.0 PayoutDelivery route, and the other sends the byte array that
 * ArchiverSerializer.ArchiveObject makes from it to PayoutDelivery/Zip. Neither returns a value.
 */
using Galdelin.Kiosk.Integration.Api.Clients.Base;
using Galdelin.Kiosk.Integration.Api.Extensions;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Payouts;

namespace Galdelin.Kiosk.Integration.Api.Clients;

internal class PayoutsApiClient(IServiceProvider serviceProvider, IHttpClientFactory httpClientFactory, IApiClientUrlService apiClientUrlService, HttpClient httpClient) : BaseClient(serviceProvider, httpClientFactory, apiClientUrlService, httpClient), IPayoutsApiClient
{
    protected override Type ClientInterfaceType => typeof(IPayoutsApiClient);


    /// <inheritdoc />
    public async Task SendPayoutAsync(
       Payout payout,
       CancellationToken token)
    {
        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payout/PayoutDelivery");

        await PostAsJsonAsync(url, payout, token);
    }

    public async Task SendPayoutZipAsync(Payout payout, CancellationToken token)
    {
        // The payout is archived into bytes first, so the JSON body is that byte array rather than
        // the payout's own fields.
        var bytes = ArchiverSerializer.ArchiveObject(payout);

        var url = UriBuilderExtensions.GetUrl("v1.0/Kiosk/Payout/PayoutDelivery/Zip");

        await PostAsJsonAsync(url, bytes, token);
    }
}
