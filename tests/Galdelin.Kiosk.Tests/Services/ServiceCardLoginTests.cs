/*
 * Each test builds a service provider, imports a kiosk bundle for id 42 and makes a random 16-byte
 * pepper. It stores card records hashed with that pepper through the card manager, then calls
 * CheckAsync with card data as the reader would give it. The tests cover the result before a
 * pepper exists, a valid approved card, its PIN, and event details that leave out the card number.
 * They also cover an unknown card, a card registered on this kiosk that is valid for a limited
 * time before approval, and the kiosk properties that disable tokens and card login.
 */
using System.Security.Cryptography;
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Tests.Database;
using Interfaces;
using Interfaces.Certificates;
using Interfaces.DB;
using MediatR;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The check of a card held to the reader on the service menu's login page: the card store's
/// records (as the sync with the server and a registration on this kiosk leave them), the pepper
/// kept encrypted with the kiosk's certificate, and the kiosk properties that turn card login or
/// wallet tokens off.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class ServiceCardLoginTests : IAsyncLifetime
{
    /// <summary>
    /// The number is stored with spaces. A lookup with dashes and a hash of the bare digits both
    /// match it, which shows the number is reduced to digits before hashing.
    /// </summary>
    private const string Pan = "4111 1111 1111 1111";
    private ServiceProvider _provider;
    private IDBServiceCardManager _cards;
    private ServiceCardLoginService _login;
    /// <summary>
    /// A new pepper is made for each test. The card store does not have it until
    /// SetServiceCardPepperAsync is called.
    /// </summary>
    private byte[] _pepper;

    public async Task InitializeAsync()
    {
        _provider = await ServicesDatabase.BuildAsync();
        var importer = _provider.GetRequiredService<ICertificateImporter>();
        // The bundle is opened with "42", the id it was locked with. The import comes before any
        // pepper is set.
        importer.Import(CertificateStoreCollection.IssueKioskBundle(42), "42");
        _cards = _provider.GetRequiredService<IDBServiceCardManager>();
        _login = _provider.GetRequiredService<ServiceCardLoginService>();
        _pepper = RandomNumberGenerator.GetBytes(16);
    }

    public async Task DisposeAsync()
    {
        CertificateStoreCollection.Clear(_provider.GetRequiredService<ICertificateAccessor>());
        await _provider.DisposeAsync();
    }

    /// <summary>
    /// Builds a card record the way sync or a local registration would. The PIN is hashed with a
    /// new salt for each record, and the salt is stored as Base64.
    /// </summary>
    private async Task<ServiceCardRecord> StoreAsync(string pan, string pin, DateTime? approvedAt, DateTime registeredAt, bool isToken = false)
    {
        byte[] salt = ServiceCardCrypto.NewSalt();
        var record = new ServiceCardRecord
        {
            CardHash = ServiceCardCrypto.HashCard(pan, _pepper),
            PinHash = ServiceCardCrypto.HashPin(pin, salt),
            PinSalt = Convert.ToBase64String(salt),
            UserId = 7,
            RegisteredAt = registeredAt,
            ApprovedAt = approvedAt,
            RegistrationId = Guid.NewGuid().ToString("N"),
            IsToken = isToken,
        };
        // Approved records are upserted as approved cards. Records with no approval time are saved
        // as pending.
        if (approvedAt.HasValue)
            await _cards.UpsertApprovedServiceCardAsync(record);
        else
            await _cards.SavePendingServiceCardAsync(record);
        return record;
    }

    [Fact]
    public async Task Approved_card_is_valid_and_its_pin_is_checked_and_a_card_not_stored_is_unknown()
    {
        // Before a pepper is stored, no card number can be hashed, so the check reports
        // PepperMissing.
        Assert.Equal(ServiceCardCheckResult.PepperMissing, (await _login.CheckAsync(new CardData { Number = Pan })).Result);
        Assert.True(await _cards.SetServiceCardPepperAsync(Convert.ToBase64String(_pepper)));
        await StoreAsync(Pan, "0420", DateTime.UtcNow.AddDays(-30), DateTime.UtcNow.AddDays(-31));

        // The dashed form of the stored number still matches, and the record's user id of 7 comes
        // back with it.
        var check = await _login.CheckAsync(new CardData { Number = "4111-1111-1111-1111" });
        Assert.Equal(ServiceCardCheckResult.Valid, check.Result);
        Assert.Equal(7, check.Card.UserId);
        Assert.True(ServiceCardLoginService.VerifyPin(check.Card, "0420"));
        Assert.False(ServiceCardLoginService.VerifyPin(check.Card, "0421"));
        // With requirePin set, the details hold the first eight characters of the card hash but no
        // digits of the card number.
        string details = ServiceCardLoginService.BuildEventDetails(check, requirePin: true);
        Assert.DoesNotContain("4111", details);
        Assert.Contains(check.CardHash[..8], details);

        var unknown = await _login.CheckAsync(new CardData { Number = "5168 0000 0000 0001" });
        Assert.Equal(ServiceCardCheckResult.NotFound, unknown.Result);
        // Even an unknown card carries its hash, which is the hash of the digits alone.
        Assert.Equal(ServiceCardCrypto.HashCard("5168000000000001", _pepper), unknown.CardHash);
    }

    [Fact]
    public async Task Card_registered_here_logs_in_for_seven_days_before_the_server_approves_it()
    {
        await _cards.SetServiceCardPepperAsync(Convert.ToBase64String(_pepper));
        // This card has no approval and was registered three days ago.
        await StoreAsync(Pan, "0420", null, DateTime.UtcNow.AddDays(-3));

        var check = await _login.CheckAsync(new CardData { Number = Pan });
        Assert.Equal(ServiceCardCheckResult.Valid, check.Result);
        Assert.True(check.IsUnapproved);
        // The event details of an unapproved card end with a marker saying it is not confirmed.
        Assert.EndsWith("; не підтверджена", ServiceCardLoginService.BuildEventDetails(check, requirePin: true));

        // Moves the service's clock five days ahead, so the card is eight days old. That is past
        // the seven days an unapproved card may log in, and the result becomes SyncFailed.
        _login.UtcNow = () => DateTime.UtcNow.AddDays(5);
        Assert.Equal(ServiceCardCheckResult.SyncFailed, (await _login.CheckAsync(new CardData { Number = Pan })).Result);
    }

    [Fact]
    public async Task Kiosk_properties_turn_card_login_and_wallet_tokens_off()
    {
        await _cards.SetServiceCardPepperAsync(Convert.ToBase64String(_pepper));
        await StoreAsync(Pan, "0420", DateTime.UtcNow, DateTime.UtcNow);
        var mediator = _provider.GetRequiredService<IMediator>();

        // Card data marked as a token is refused as Revoked while wallet tokens are still enabled.
        Assert.Equal(ServiceCardCheckResult.Revoked, (await _login.CheckAsync(new CardData { Number = Pan, IsToken = true })).Result);
        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.ServiceCardTokensDisabled, "1"));
        Assert.Equal(ServiceCardCheckResult.Token, (await _login.CheckAsync(new CardData { Number = Pan, IsToken = true })).Result);
        await mediator.Send(new UpdateKioskProperty(KioskPropertyKeys.ServiceCardLoginDisabled, "1"));
        Assert.Equal(ServiceCardCheckResult.Disabled, (await _login.CheckAsync(new CardData { Number = Pan })).Result);
        // IsEnabledAsync follows the same login-disabled property.
        Assert.False(await _login.IsEnabledAsync());
    }
}
