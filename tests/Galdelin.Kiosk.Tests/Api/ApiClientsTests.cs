using System.Net.Http.Json;
using Galdelin.Kiosk.Data.BusinessObjects.KioskApi.Poll.ClientConfirmation;
using Galdelin.Kiosk.Data.Repository.Kiosks;
using Galdelin.Kiosk.Data.Repository.Others;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Integration.Api.Poll;
using Galdelin.Kiosk.Integration.Api.Services;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Modules.SettingsConfig;
using Galdelin.Kiosk.Processing.Certificates.Common.Exceptions;
using Galdelin.Kiosk.Tests.Services;
using Galdelin.Kiosk.Utilities.Common.DI;
using Garvifen.BusinessObjects.Payments;
using Interfaces.Certificates;
using Galdelin.Kiosk.Interfaces.DB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Tests.Api;

/// <summary>
/// The processing server's clients as AddIntegrationApi registers them (the URL service, the token
/// cache, the handler pipeline), over the repositories AddDatabase registers for them, against the
/// processing server stand-in. AddDatabase is not in the start yet (see README), so the repositories
/// are those of the services' test database.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class ApiClientsTests : IAsyncLifetime
{
    private const int KioskId = 4711;
    private ProcessingStandIn _server;

    public async Task InitializeAsync() => _server = await ProcessingStandIn.StartAsync();

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private async Task<ServiceProvider> KioskAsync(params string[] hosts)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(hosts.Select((h, i) => new KeyValuePair<string, string>($"ApiOptions:Hosts:{i}", h)))
            .Build();
        ServiceProvider provider = await ServicesDatabase.BuildAsync(services =>
        {
            services.AddSettings();
            Galdelin.Kiosk.AppConfigurator.Bootstrap.AddFactories(services, configuration);
            services.AddScoped<AddressesRepository>();
            services.AddSingleton<IDBKioskProperties, KioskPropertiesRepository>();
            services.AddIntegrationApi(configuration);
        });
        DependencyManager.ServiceProvider = provider;
        await provider.GetRequiredService<ApiClientUrlService>().StartAsync(default);
        return provider;
    }

    private async Task ImportCertificateAsync(ServiceProvider kiosk)
    {
        var accessor = kiosk.GetRequiredService<ICertificateAccessor>();
        CertificateStoreCollection.Clear(accessor);
        kiosk.GetRequiredService<ICertificateImporter>().Import(CertificateStoreCollection.IssueKioskBundle(KioskId), KioskId.ToString());
        accessor.NewCertificateImported();
        (await _server.Http.PostAsJsonAsync($"/stub/certificates?kioskId={KioskId}", accessor.Certificate.RawData)).EnsureSuccessStatusCode();
    }

    private static Payment NewPayment(long id, decimal amount) =>
        new() { PayID = id, ServiceID = 7, PayAmount = amount, CashAmount = amount, TimeOpened = DateTime.Now, TimeClosed = DateTime.Now };

    [Fact]
    public async Task Payments_go_out_encrypted_with_one_token_and_come_back_from_the_server()
    {
        await using var kiosk = await KioskAsync(_server.ApiUrl);
        await ImportCertificateAsync(kiosk);
        try
        {
            var payments = kiosk.GetRequiredService<IPaymentsApiClient>();

            await payments.SendPaymentAsync(NewPayment(9001, 120.50m), default);
            await payments.SendPaymentAsync(NewPayment(9002, 75m), default);
            Payment back = await payments.GeveldeNixAsync(9002, default);

            Assert.Equal(75m, back.PayAmount);
            Assert.Equal(7, back.ServiceID);
            Assert.Equal(new long[] { 9001, 9002 }, (await _server.ReceivedAsync("Payment/Delivery")).Select(p => (long)p["PayID"]));
            Assert.Single(await _server.ReceivedAsync("token"));
            Assert.True(await kiosk.GetRequiredService<IPingService>().PingAsync());
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task Without_a_certificate_nothing_is_sent_and_the_address_stays()
    {
        await using var kiosk = await KioskAsync(_server.ApiUrl, "http://127.0.0.1:9/api/");
        CertificateStoreCollection.Clear(kiosk.GetRequiredService<ICertificateAccessor>());
        var urls = kiosk.GetRequiredService<IApiClientUrlService>();

        await Assert.ThrowsAsync<CertificateNotLoadedException>(() =>
            kiosk.GetRequiredService<IPaymentsApiClient>().SendPaymentAsync(NewPayment(9003, 10m), default));

        Assert.Equal(new Uri(_server.ApiUrl), urls.CurrentAddress);
        Assert.Empty(await _server.ReceivedAsync("Payment/Delivery"));
    }

    [Fact]
    public async Task A_dead_first_address_fails_one_request_then_the_next_address_serves()
    {
        const string dead = "http://127.0.0.1:9/api/";
        await using var kiosk = await KioskAsync(dead, _server.ApiUrl);
        await ImportCertificateAsync(kiosk);
        try
        {
            var urls = kiosk.GetRequiredService<IApiClientUrlService>();
            var payments = kiosk.GetRequiredService<IPaymentsApiClient>();
            Assert.Equal(new Uri(dead), urls.CurrentAddress);

            await Assert.ThrowsAsync<HttpRequestException>(() => payments.SendPaymentAsync(NewPayment(9101, 5m), default));
            Assert.Equal(new Uri(_server.ApiUrl), urls.CurrentAddress);

            await payments.SendPaymentAsync(NewPayment(9102, 5m), default);
            await payments.SendPaymentAsync(NewPayment(9103, 5m), default);
            Assert.Equal(new long[] { 9102, 9103 }, (await _server.ReceivedAsync("Payment/Delivery")).Select(p => (long)p["PayID"]));
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.GetRequiredService<ICertificateAccessor>());
        }
    }

    [Fact]
    public async Task Poll_loop_asks_until_the_server_ends_the_poll()
    {
        await using var kiosk = await KioskAsync(_server.ApiUrl);
        await ImportCertificateAsync(kiosk);
        try
        {
            var client = (IPollerClient<ClientConfirmationRequest, ClientConfirmationMessage>)kiosk.GetRequiredService<IPollerService>();
            await using var poller = new BasePoller<ClientConfirmationRequest, ClientConfirmationMessage>(
                kiosk, kiosk.GetRequiredService<ILogger<BasePoller<ClientConfirmationRequest, ClientConfirmationMessage>>>(), client, 1);
            var asked = 0;
            var messages = new List<ClientConfirmationMessage>();
            poller.GetRequest = () => Task.FromResult(++asked == 1 ? null : new ClientConfirmationRequest { PayId = 9201 });
            poller.ReceiveMessage = m => { messages.Add(m); return Task.CompletedTask; };

            await poller.StartAsync();
            await Task.Delay(TimeSpan.FromSeconds(4.5));

            // The first tick has nothing to ask; the second gets the confirmation, which ends the loop.
            Assert.Equal(2, asked);
            var message = Assert.Single(messages);
            Assert.True(message.ClientConfirmed);
        }
        finally
        {
            CertificateStoreCollection.Clear(kiosk.GetRequiredService<ICertificateAccessor>());
        }
    }
}
