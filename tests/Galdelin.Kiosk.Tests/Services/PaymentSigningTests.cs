/*
 * A service provider is built with settings, the certificates repository, a recording certificates
 * API client and an events sender that does nothing, and AddCertificates is called after them. No
 * kiosk certificate is imported, and the test checks what the certificate manager and the database
 * password provider do without one. Disposal deletes stored payment sign certificates, clears the
 * certificate stores and then disposes the provider.
 */
using System.Text;
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Galdelin.Kiosk.Data.Repository.Certificates;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.Certificates;
using Galdelin.Kiosk.Tests.Database;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.Payments;
using Interfaces.Certificates;
using Interfaces.Modules;
using Galdelin.Kiosk.Modules.SettingsConfig;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The payment signing part as AddCertificates registers it, on a kiosk without its certificate
/// (ServicesJobStartTests signs payments on a started kiosk with one). The server's client and the
/// events sender are put in their places here.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class PaymentSigningTests : IAsyncLifetime
{
    /// <summary>
    /// Records each payment sign key sent to the server. Its generate methods throw
    /// NotSupportedException, so any certificate generation fails the test.
    /// </summary>
    private sealed class ServerKeys : ICertificatesApiClient
    {
        public List<PaymentSignCertificateArgs> Received { get; } = [];
        public Task<byte[]> GenerateAsync(CertificateGenerationArgs args, CancellationToken token = default) => throw new NotSupportedException();
        public Task<byte[]> GenerateRemoteAsync(CertificateGenerationArgs args, CancellationToken token = default) => throw new NotSupportedException();
        public Task SendPaymentSignKeyAsync(PaymentSignCertificateArgs args, CancellationToken token = default)
        {
            Received.Add(args);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Accepts the events sender's calls and does nothing with them.
    /// </summary>
    private sealed class NoEventsSender : IEventsSender
    {
        public void ForceSendEventsToServer() { }
        public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>
    /// One instance is registered as the singleton client, so the test reads the same Received list
    /// the provider's services add to.
    /// </summary>
    private readonly ServerKeys _server = new();
    private ServiceProvider _provider;

    public async Task InitializeAsync()
    {
        // Registers the code-pages encoding provider, so Encoding.GetEncoding can return code-page
        // encodings beyond the built-in ones.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        _provider = await ServicesDatabase.BuildAsync(services =>
        {
            services.AddSettings();
            services.AddSingleton<CertificatesRepository>();
            services.AddSingleton<ICertificatesApiClient>(_server);
            services.AddSingleton<IEventsSender, NoEventsSender>();
            services.AddCertificates();
        });
    }

    public async Task DisposeAsync()
    {
        // Deletes the stored payment sign certificates, so later tests in the database collection
        // do not find this test's rows.
        _provider.GetRequiredService<CertificatesRepository>().DeleteAllPaymentSignCertificate();
        CertificateStoreCollection.Clear(_provider.GetRequiredService<ICertificateAccessor>());
        await _provider.DisposeAsync();
    }

    /// <summary>
    /// Builds a payment whose second amount is the amount minus a fixed 5. For example, 105 gives
    /// 100 and 5.
    /// </summary>
    private static Payment NewPayment(decimal amount) =>
        new(1001, 1, 77, "UA213223130000026007233566001", amount, amount - 5m, 5m, 0m,
            new DateTime(2026, 12, 15, 10, 30, 0), new DateTime(2026, 12, 15, 10, 31, 0));

    [Fact]
    public void Without_the_kiosk_certificate_no_key_is_made_and_nothing_is_signed()
    {
        var manager = _provider.GetRequiredService<ICertificateManager>();

        Assert.False(manager.CheckService());
        Assert.Empty(_server.Received);
        // SignPayment returns null instead of a signature.
        Assert.Null(manager.SignPayment(NewPayment(105m)));

        var password = _provider.GetRequiredService<IDbCryptoProvider>();
        Assert.False(password.HasDbPassword);
        // With no database password stored, the provider returns "default_password".
        Assert.Equal("default_password", password.GetDbPassword());
    }
}
