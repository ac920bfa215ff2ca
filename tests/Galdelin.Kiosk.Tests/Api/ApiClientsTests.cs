using System.Net.Http.Json;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Integration.Api.Poll;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Payments;
using Interfaces.Certificates;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Tests.Api;

/// <summary>
/// The processing server's clients as the program's start registers them (AddIntegrationApi: the
/// URL service, the token cache, the handler pipeline) against the processing server stand-in, on
/// a kiosk.db of the test's own.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ApiClientsTests : IAsyncLifetime
{
    private const int KioskId = 4711;
    /// <summary>
    /// xUnit makes a new instance per test and calls InitializeAsync and DisposeAsync around it, so
    /// each test's ReceivedAsync lists hold only that test's requests.
    /// </summary>
    private ProcessingStandIn _server;

    public async Task InitializeAsync() => _server = await ProcessingStandIn.StartAsync();

    public async Task DisposeAsync() => await _server.DisposeAsync();

    /// <summary>
    /// The hosts become indexed config keys in argument order: Kiosk(dead, api) gives Hosts:0=dead
    /// and Hosts:1=api, and Hosts:0 is the starting CurrentAddress, as one test below asserts.
    /// </summary>
    private static WebApplication Kiosk(params string[] hosts) =>
        Program.BuildApp(TestPaths.Args(TestPaths.NewRoot(), TestPaths.FreeUrl())
            .Concat(hosts.Select((h, i) => $"--ApiOptions:Hosts:{i}={h}")).ToArray());

    /// <summary>
    /// The kiosk's certificate in its store before the start (kiosk.db is keyed from it), and the
    /// same certificate with the back office.
    /// </summary>
    private async Task ImportCertificateAsync()
    {
        var certificate = CertificateStoreCollection.ImportKiosk(KioskId);
        (await _server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", certificate.RawData)).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// ServiceID 7 matches the account the validation test registers and the value read back;
    /// CashAmount equals PayAmount.
    /// </summary>
    private static Payment NewPayment(long id, decimal amount) =>
        new() { PayID = id, ServiceID = 7, PayAmount = amount, CashAmount = amount, TimeOpened = DateTime.Now, TimeClosed = DateTime.Now };

    [Fact]
    public async Task Payments_go_out_encrypted_with_one_token_and_come_back_from_the_server()
    {
        await ImportCertificateAsync();
        await using var kiosk = Kiosk(_server.ApiUrl);
        try
        {
            var payments = kiosk.Services.GetRequiredService<IPaymentsApiClient>();

            await payments.SendPaymentAsync(NewPayment(9001, 120.50m), default);
            await payments.SendPaymentAsync(NewPayment(9002, 75m), default);
            // The amount and service asserted next come from what the server stored for 9002, not
            // from the local object.
            Payment back = await payments.GeveldeNixAsync(9002, default);

            Assert.Equal(75m, back.PayAmount);
            Assert.Equal(7, back.ServiceID);
            Assert.Equal(new long[] { 9001, 9002 }, (await _server.ReceivedAsync("Payment/Delivery")).Select(p => (long)p["PayID"]));
            // Two sends and a read, yet one token request: the cached token serves all three
            // calls.
            Assert.Single(await _server.ReceivedAsync("token"));
            Assert.True(await kiosk.Services.GetRequiredService<IPingService>().PingAsync());
        }
        finally
        {
            // The shared store must be cleared even when an assertion fails, or the next test
            // would see this kiosk's certificate.
            CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task A_plain_payout_goes_to_the_delivery_route_not_to_its_archives_route()
    {
        await ImportCertificateAsync();
        await using var kiosk = Kiosk(_server.ApiUrl);
        try
        {
            await kiosk.Services.GetRequiredService<IPayoutsApiClient>().SendPayoutAsync(
                new Garvifen.BusinessObjects.Payouts.Payout { PayoutId = 9401, ServiceId = 7, PayoutAmount = 50m }, default);

            // Assert.Single also proves the payout arrived exactly once on the delivery route.
            Assert.Equal(9401, (long)Assert.Single(await _server.ReceivedAsync("Payout/PayoutDelivery"))["PayoutId"]);
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task Without_a_certificate_nothing_is_sent_and_the_address_stays()
    {
        // No certificate is imported, and a second host is given so that a wrong failover would
        // show as a changed CurrentAddress.
        await using var kiosk = Kiosk(_server.ApiUrl, "http://127.0.0.1:9/api/");
        var urls = kiosk.Services.GetRequiredService<IApiClientUrlService>();

        // The missing certificate fails the call before any request, so it must not count as a
        // dead address.
        await Assert.ThrowsAsync<CertificateNotLoadedException>(() =>
            kiosk.Services.GetRequiredService<IPaymentsApiClient>().SendPaymentAsync(NewPayment(9003, 10m), default));

        Assert.Equal(new Uri(_server.ApiUrl), urls.CurrentAddress);
        Assert.Empty(await _server.ReceivedAsync("Payment/Delivery"));
    }

    [Fact]
    public async Task Payment_details_pass_for_an_account_the_server_knows_and_fail_for_another()
    {
        await ImportCertificateAsync();
        await using var kiosk = Kiosk(_server.ApiUrl);
        try
        {
            (await _server.Http.PostAsJsonAsync("/stub/accounts", new
            {
                ServiceID = 7,
                Props = new Dictionary<string, string> { ["account"] = "1234" },
                Vars = new Dictionary<string, string> { ["client_name"] = "Shevchenko" }
            })).EnsureSuccessStatusCode();
            var payments = kiosk.Services.GetRequiredService<IPaymentsApiClient>();
            // Every request uses service 7, and only the account prop differs, so the result
            // depends on the account alone.
            InValidateArgs Args(long payId, string account) => new(payId, 7, new Dictionary<string, string> { ["account"] = account });

            OutValidateArgs known = await payments.ValidateAsync(Args(9301, "1234"), default);
            OutValidateArgs unknown = await payments.ValidateAsync(Args(9302, "9999"), default);

            Assert.True(known.ValidateResult);
            Assert.Equal("Shevchenko", known["client_name"]);
            Assert.False(unknown.ValidateResult);
            Assert.Equal("Рахунок не знайдено", unknown.ValidateMessage);
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task A_dead_first_address_fails_one_request_then_the_next_address_serves()
    {
        // No server answers at this address in the test, so a request to it fails.
        const string dead = "http://127.0.0.1:9/api/";
        await ImportCertificateAsync();
        await using var kiosk = Kiosk(dead, _server.ApiUrl);
        try
        {
            var urls = kiosk.Services.GetRequiredService<IApiClientUrlService>();
            var payments = kiosk.Services.GetRequiredService<IPaymentsApiClient>();
            Assert.Equal(new Uri(dead), urls.CurrentAddress);

            // The failed request moves CurrentAddress to the next host but is not retried there,
            // so payment 9101 never arrives and only 9102 and 9103 do.
            await Assert.ThrowsAsync<HttpRequestException>(() => payments.SendPaymentAsync(NewPayment(9101, 5m), default));
            Assert.Equal(new Uri(_server.ApiUrl), urls.CurrentAddress);

            await payments.SendPaymentAsync(NewPayment(9102, 5m), default);
            await payments.SendPaymentAsync(NewPayment(9103, 5m), default);
            Assert.Equal(new long[] { 9102, 9103 }, (await _server.ReceivedAsync("Payment/Delivery")).Select(p => (long)p["PayID"]));
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task Poll_loop_asks_until_the_server_ends_the_poll()
    {
        await ImportCertificateAsync();
        await using var kiosk = Kiosk(_server.ApiUrl);
        try
        {
            // The registered IPollerService also implements the client interface the poller needs,
            // hence the cast.
            var client = (IPollerClient<ClientConfirmationRequest, ClientConfirmationMessage>)kiosk.Services.GetRequiredService<IPollerService>();
            await using var poller = new BasePoller<ClientConfirmationRequest, ClientConfirmationMessage>(
                kiosk.Services, kiosk.Services.GetRequiredService<ILogger<BasePoller<ClientConfirmationRequest, ClientConfirmationMessage>>>(), client, 1);
            var asked = 0;
            var messages = new List<ClientConfirmationMessage>();
            // The first call returns null, so that tick sends nothing. Later calls ask about PayId
            // 9201.
            poller.GetRequest = () => Task.FromResult(++asked == 1 ? null : new ClientConfirmationRequest { PayId = 9201 });
            poller.ReceiveMessage = m => { messages.Add(m); return Task.CompletedTask; };

            await poller.StartAsync();
            // A loop that had not ended would call GetRequest again within this wait and push
            // asked past 2.
            await Task.Delay(TimeSpan.FromSeconds(4.5));

            // The first tick has nothing to ask; the second gets the confirmation, which ends the loop.
            Assert.Equal(2, asked);
            var message = Assert.Single(messages);
            Assert.True(message.ClientConfirmed);
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.Services.GetRequiredService<ICertificateAccessor>());
        }
    }
}
