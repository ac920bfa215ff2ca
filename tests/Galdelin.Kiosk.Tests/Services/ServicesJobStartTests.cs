/*
 * Tests services of one kiosk that StartedKiosk starts once and that xUnit's class fixture shares
 * with every test in ServicesJobStartTests, so cards, token mappings and property changes made by
 * one test stay in place for the next. The tests cover payment signing against the public key that
 * the start uploads to the processing server, service-card registration with approval and PIN
 * login, kiosk property updates sent through MediatR, and wallet-token lookup by ICardTokenService
 * and INfcCardPaymentService. Server-side state is set by posting to the server's /stub endpoints
 * before the kiosk's services are asked. The collection attribute keeps these tests apart from
 * other certificate-store tests.
 */
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Data.BusinessObjects.Certificates;
using Galdelin.Kiosk.Data.BusinessObjects.Payments;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Interfaces.Providers;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Payments;
using Interfaces;
using Interfaces.Certificates;
using MediatR;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>One started kiosk (certificate of kiosk 4714) and the stand-in, for the job tests below.</summary>
public sealed class StartedKiosk : IAsyncLifetime
{
    /// <summary>
    /// This is the id the kiosk starts with, and the value the sign-key test expects both in the
    /// uploaded args and in the signed snapshot.
    /// </summary>
    public const int KioskId = 4714;
    public ProcessingStandIn Server { get; private set; }
    public WebApplication Kiosk { get; private set; }

    /// <summary>
    /// xUnit calls this once before the class's first test, and the tuple assignment fills both
    /// properties from the started pair.
    /// </summary>
    public async Task InitializeAsync() => (Kiosk, Server) = await DeviceStandIns.StartKioskAsync(kioskId: KioskId);

    /// <summary>
    /// xUnit calls this after the last test, and it stops the kiosk and the server together.
    /// </summary>
    public Task DisposeAsync() => DeviceStandIns.StopKioskAsync(Kiosk, Server);
}

/// <summary>Payment signing, service-card login and kiosk properties on a started kiosk.</summary>
[Collection(CertificateStoreCollection.Name)]
public class ServicesJobStartTests(StartedKiosk started) : IClassFixture<StartedKiosk>
{
    /// <summary>
    /// These services come from the started kiosk's root provider, so its singletons are the ones
    /// its own start runs with.
    /// </summary>
    private IServiceProvider Services => started.Kiosk.Services;

    [Fact]
    public async Task The_start_makes_a_payment_sign_key_the_server_gets_and_signs_payments_with_it()
    {
        // Assert.Single needs exactly one body on this path, so a second upload of the sign key
        // fails the test.
        var bodies = await started.Server.ReceivedAsync("PaymentSignKey/Zip");
        // The body is a JSON string holding base64 text, which unpacks through ArchiverSerializer
        // to the PaymentSignCertificateArgs the kiosk sent.
        var sent = ArchiverSerializer.ExtractObject<PaymentSignCertificateArgs>(Convert.FromBase64String(Assert.Single(bodies).GetValue<string>()));
        Assert.Equal(StartedKiosk.KioskId, sent.KioskId);

        var payment = new Payment(1001, 1, 77, "UA213223130000026007233566001", 105m, 100m, 5m, 0m,
            new DateTime(2026, 12, 15, 10, 30, 0), new DateTime(2026, 12, 15, 10, 31, 0));
        string sign = Services.GetRequiredService<ICertificateManager>().SignPayment(payment);
        using var rsa = RSA.Create();
        // The uploaded key is base64 SubjectPublicKeyInfo, and the check below passes only if it
        // pairs with the key that signed.
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(sent.PublicKey), out _);
        // The signed bytes are the snapshot's ToString with KioskId set, encoded as windows-1251,
        // and any other text or encoding fails the check.
        byte[] snapshot = Encoding.GetEncoding("windows-1251").GetBytes(new PaymentSignSnapshot(payment) { KioskId = StartedKiosk.KioskId }.ToString());
        // The check uses SHA-256 with PKCS#1 v1.5 padding, and the signature has to be made the
        // same way.
        Assert.True(rsa.VerifyData(snapshot, Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public async Task A_card_registered_here_and_approved_on_the_server_logs_in_with_its_pin()
    {
        var sync = Services.GetRequiredService<ServiceCardSyncService>();
        var registration = Services.GetRequiredService<ServiceCardRegistrationService>();
        var login = Services.GetRequiredService<ServiceCardLoginService>();
        var card = new CardData { Number = "4111 1111 1111 1111" };

        // The pepper must be fetched from the server before the card is registered.
        Assert.True(await sync.RefreshPepperAsync());
        Assert.Equal(ServiceCardRegisterResult.Success, await registration.RegisterAsync(card, "0420", 7));
        // This pushes the pending registration to the server, and the check below reads the card's
        // RegistrationId for the approve call.
        await registration.SendPendingAsync();
        var check = await login.CheckAsync(card);
        // Once sent but not yet approved, the card is found but flagged as unapproved.
        Assert.True(check.IsUnapproved);
        (await started.Server.Http.PostAsync($"/stub/service-cards/approve?registrationId={check.Card.RegistrationId}", null)).EnsureSuccessStatusCode();

        // Exactly one card comes down, because only this registration was approved on the server.
        Assert.Equal(1, await sync.SyncApprovedCardsAsync());
        check = await login.CheckAsync(card);
        Assert.Equal((ServiceCardCheckResult.Valid, false), (check.Result, check.IsUnapproved));
        // VerifyPin works on the stored card record: "0420" matches, and "0421", one digit off,
        // does not.
        Assert.True(ServiceCardLoginService.VerifyPin(check.Card, "0420"));
        Assert.False(ServiceCardLoginService.VerifyPin(check.Card, "0421"));
        // A number that was never registered gives NotFound rather than an unapproved result.
        Assert.Equal(ServiceCardCheckResult.NotFound, (await login.CheckAsync(new CardData { Number = "5168 0000 0000 0001" })).Result);
    }

    [Fact]
    public async Task Kiosk_properties_read_by_the_screens_follow_an_update()
    {
        var properties = Services.GetRequiredService<IKioskPropertyProvider>();
        var mediator = Services.GetRequiredService<IMediator>();

        // Before any update, the read gives 5, the same as the fallback passed in.
        Assert.Equal(5, properties.GetInt(KioskPropertyKeys.ServiceCardMaxPerUser, 5));
        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.ServiceCardMaxPerUser, "3"));
        // The provider shows the new value on its next read, with no restart in between.
        Assert.Equal(3, properties.GetInt(KioskPropertyKeys.ServiceCardMaxPerUser, 5));
        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.ServiceCardMaxPerUser, "три"));
        // A value that does not parse as an int makes GetInt return the fallback 5, not the
        // earlier 3.
        Assert.Equal(5, properties.GetInt(KioskPropertyKeys.ServiceCardMaxPerUser, 5));
    }

    [Fact]
    public async Task A_wallet_token_is_resolved_by_the_server_for_the_current_payment_and_an_unknown_one_gives_no_number()
    {
        (await started.Server.Http.PostAsync("/stub/card-tokens?token=4890000011112222&number=4111111111111111", null)).EnsureSuccessStatusCode();
        using var scope = Services.CreateScope();
        var tokens = scope.ServiceProvider.GetRequiredService<ICardTokenService>();
        // The payment context is read from the root provider, and the scoped token service must
        // attach this same MainPayId.
        long payId = Services.GetRequiredService<IClienveldeNixsContext>().MainPayId;

        var known = await tokens.GetCardNumberFromToken("4890000011112222");
        // A mapped token gives back the real card number together with the current main pay id.
        Assert.Equal(("4111111111111111", payId), (known.CardNumber, known.PayId));
        // An unmapped token gives a null CardNumber instead of throwing.
        Assert.Null((await tokens.GetCardNumberFromToken("4890000099999999")).CardNumber);
    }

    [Fact]
    public async Task An_nfc_wallet_card_goes_on_the_payment_with_its_real_number_and_its_token()
    {
        (await started.Server.Http.PostAsync("/stub/card-tokens?token=4890000033334444&number=5168000000000001", null)).EnsureSuccessStatusCode();
        using var scope = Services.CreateScope();
        var nfc = scope.ServiceProvider.GetRequiredService<INfcCardPaymentService>();
        IClienveldeNix payment = Services.GetRequiredService<IClienveldeNixsContext>().CurrentItem;

        // With IsToken set, the token is resolved through the mapping posted above: the real
        // number goes into card_reader_value, the token into card_reader_token_value, and
        // is_token_card becomes "1".
        await nfc.ApplyCardAsync(payment, new CardData { Number = "4890000033334444", IsToken = true });
        Assert.Equal("5168000000000001", payment.Variables.GetValueFor<string>("card_reader_value"));
        Assert.Equal("4890000033334444", payment.Variables.GetValueFor<string>("card_reader_token_value"));
        Assert.Equal("1", payment.Variables.GetValueFor<string>("is_token_card"));

        // A plain number is written as it is into card_reader_value, and the token variables set
        // before are not checked here.
        await nfc.ApplyCardAsync(payment, new CardData { Number = "4111111111111111" });
        Assert.Equal("4111111111111111", payment.Variables.GetValueFor<string>("card_reader_value"));
    }
}
