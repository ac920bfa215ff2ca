using System.Security.Cryptography;
using System.Text;
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Galdelin.Kiosk.Data.BusinessObjects.Payments;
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
/// The payment signing part as AddCertificates registers it: the start-up key check makes a key
/// pair, stores it encrypted with the kiosk's certificate and hands its public half to the
/// processing server; payments are then signed with it, and the database password comes from the
/// certificate. The server's client and the events sender are put in their places here: at the
/// program's start the check's event log entry waits on the events sender (issue 8, see README).
/// </summary>
[Collection(DatabaseCollection.Name)]
public class PaymentSigningTests : IAsyncLifetime
{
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

    private sealed class NoEventsSender : IEventsSender
    {
        public void ForceSendEventsToServer() { }
        public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    private readonly ServerKeys _server = new();
    private ServiceProvider _provider;

    public async Task InitializeAsync()
    {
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
        _provider.GetRequiredService<CertificatesRepository>().DeleteAllPaymentSignCertificate();
        CertificateStoreCollection.Clear(_provider.GetRequiredService<ICertificateAccessor>());
        await _provider.DisposeAsync();
    }

    private static Payment NewPayment(decimal amount) =>
        new(1001, 1, 77, "UA213223130000026007233566001", amount, amount - 5m, 5m, 0m,
            new DateTime(2026, 12, 15, 10, 30, 0), new DateTime(2026, 12, 15, 10, 31, 0));

    [Fact]
    public void Start_up_check_makes_a_key_the_server_gets_and_payments_are_signed_with_it()
    {
        _provider.GetRequiredService<ICertificateImporter>().Import(CertificateStoreCollection.IssueKioskBundle(42), "42");
        var certificate = _provider.GetRequiredService<ICertificateAccessor>().Certificate;
        var manager = _provider.GetRequiredService<ICertificateManager>();

        Assert.True(manager.CheckService());
        var sent = Assert.Single(_server.Received);
        Assert.Equal(42, sent.KioskId);
        Assert.NotNull(_provider.GetRequiredService<CertificatesRepository>().GeveldeNixSignCertificate().TimeSent);

        var payment = NewPayment(105m);
        string sign = manager.SignPayment(payment);
        Assert.Equal(sign, payment.Sign);
        using var rsa = RSA.Create();
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(sent.PublicKey), out _);
        byte[] Snapshot(Payment p) => Encoding.GetEncoding("windows-1251").GetBytes(new PaymentSignSnapshot(p) { KioskId = 42 }.ToString());
        Assert.True(rsa.VerifyData(Snapshot(payment), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        Assert.False(rsa.VerifyData(Snapshot(NewPayment(1050m)), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

        Assert.True(manager.CheckService());
        Assert.Single(_server.Received);

        var password = _provider.GetRequiredService<IDbCryptoProvider>();
        Assert.True(password.HasDbPassword);
        Assert.Equal(_provider.GetRequiredService<AESCrypto.AES>().GetEncryptDatabaseKey(certificate.SerialNumber), password.GetDbPassword());
    }

    [Fact]
    public void Without_the_kiosk_certificate_no_key_is_made_and_nothing_is_signed()
    {
        var manager = _provider.GetRequiredService<ICertificateManager>();

        Assert.False(manager.CheckService());
        Assert.Empty(_server.Received);
        Assert.Null(manager.SignPayment(NewPayment(105m)));

        var password = _provider.GetRequiredService<IDbCryptoProvider>();
        Assert.False(password.HasDbPassword);
        Assert.Equal("default_password", password.GetDbPassword());
    }
}
