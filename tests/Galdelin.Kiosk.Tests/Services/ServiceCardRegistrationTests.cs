/*
 * A service provider is built with an in-memory card server and an event log service, a kiosk
 * bundle for id 42 is imported, and the registration, sync, login and card-store services are
 * resolved. The test fetches the pepper and has registration refuse bad PINs and an empty card. It
 * registers two cards for one user and expects the second to replace the first. Then it turns the
 * server off and checks that sending, syncing and logging in with the pending card behave as
 * expected.
 */
using Galdelin.Kiosk.AuthorizeLocker.ServiceCards;
using Galdelin.Kiosk.Common.Interfaces.Events;
using Galdelin.Kiosk.Data.Repository.DbServices;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Tests.Database;
using Garvifen.BusinessObjects.User;
using Interfaces;
using Interfaces.Certificates;
using Interfaces.DB;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// A service engineer's card refused or kept pending by the card services AddAuthorizeLocker
/// registers (ServicesJobStartTests registers and approves one on a started kiosk). The server's
/// client is put in its place here, so that it can be down.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class ServiceCardRegistrationTests : IAsyncLifetime
{
    /// <summary>
    /// Keeps the server's cards in a list. It never sets ApprovedAt, so every card it receives
    /// stays unapproved and is left out of list and lookup answers.
    /// </summary>
    private sealed class CardServer : IServiceCardApiClient
    {
        public bool Down { get; set; }
        /// <summary>
        /// One random 16-byte pepper, Base64-encoded, for the server's lifetime.
        /// </summary>
        public string Pepper { get; } = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16));
        public List<ServiceCardInfo> Cards { get; } = [];

        /// <summary>
        /// Makes calls that use it fail with HttpRequestException while Down is set.
        /// </summary>
        private void Answer()
        {
            if (Down)
                throw new HttpRequestException("Connection refused");
        }

        public Task SendRegistrationAsync(ServiceCardRegistration registration, CancellationToken cancellationToken = default)
        {
            Answer();
            Cards.Add(new ServiceCardInfo
            {
                RegistrationId = registration.RegistrationId, CardHash = registration.CardHash.ToUpperInvariant(),
                PinHash = registration.PinHash, PinSalt = registration.PinSalt, UserId = registration.UserId,
                RegisteredAt = registration.RegisteredAt, IsToken = registration.IsToken,
            });
            return Task.CompletedTask;
        }

        public Task<ServiceCardListResponse> GetCardsAsync(string version, CancellationToken cancellationToken = default)
        {
            // When down, the card list call returns null instead of throwing.
            if (Down)
                return Task.FromResult<ServiceCardListResponse>(null);
            var approved = Cards.Where(c => c.ApprovedAt != null).ToList();
            string current = ServiceCardListVersion.Compute(approved.Select(c => c.RegistrationId));
            // If the caller's version equals the one computed from the approved registration ids,
            // only Unchanged is returned. Otherwise the approved cards are sent with the new
            // version.
            return Task.FromResult(version == current
                ? new ServiceCardListResponse { Unchanged = true, Version = current }
                : new ServiceCardListResponse { Cards = approved, Version = current });
        }

        public Task<List<ServiceCardInfo>> LookupAsync(string cardHash, CancellationToken cancellationToken = default)
        {
            Answer();
            return Task.FromResult(Cards.Where(c => c.ApprovedAt != null && c.CardHash.Equals(cardHash, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        public Task<string> GetPepperAsync(CancellationToken cancellationToken = default)
        {
            Answer();
            return Task.FromResult(Pepper);
        }
    }

    /// <summary>
    /// Registered as the singleton client, so the test's Down flag affects every service that calls
    /// the server.
    /// </summary>
    private readonly CardServer _server = new();
    private ServiceProvider _provider;
    private ServiceCardRegistrationService _registration;
    private ServiceCardSyncService _sync;
    private ServiceCardLoginService _login;
    private IDBServiceCardManager _cards;

    public async Task InitializeAsync()
    {
        _provider = await ServicesDatabase.BuildAsync(services =>
        {
            services.AddSingleton<IServiceCardApiClient>(_server);
            services.AddSingleton<IEventLogService, EventLogService>();
        });
        // The certificate goes in before the services are resolved, so they find it from their
        // first use.
        _provider.GetRequiredService<ICertificateImporter>().Import(CertificateStoreCollection.IssueKioskBundle(42), "42");
        _registration = _provider.GetRequiredService<ServiceCardRegistrationService>();
        _sync = _provider.GetRequiredService<ServiceCardSyncService>();
        _login = _provider.GetRequiredService<ServiceCardLoginService>();
        _cards = _provider.GetRequiredService<IDBServiceCardManager>();
    }

    public async Task DisposeAsync()
    {
        CertificateStoreCollection.Clear(_provider.GetRequiredService<ICertificateAccessor>());
        await _provider.DisposeAsync();
    }

    [Fact]
    public async Task Wrong_pin_or_no_card_is_refused_a_second_card_replaces_the_first_and_a_down_server_keeps_the_card_pending()
    {
        // Fetches the server's pepper first, because registration hashes the card with it.
        await _sync.RefreshPepperAsync();
        var first = new CardData { Number = "4111111111111111" };
        var second = new CardData { Number = "5168000000000001" };

        // A PIN with a letter, or one of three digits, is refused as InvalidPin.
        Assert.Equal(ServiceCardRegisterResult.InvalidPin, await _registration.RegisterAsync(first, "12a4", 7));
        Assert.Equal(ServiceCardRegisterResult.InvalidPin, await _registration.RegisterAsync(first, "123", 7));
        // Card data with no number gives EmptyCard.
        Assert.Equal(ServiceCardRegisterResult.EmptyCard, await _registration.RegisterAsync(new CardData(), "0420", 7));

        Assert.Equal(ServiceCardRegisterResult.Success, await _registration.RegisterAsync(first, "0420", 7));
        Assert.Equal(ServiceCardRegisterResult.Success, await _registration.RegisterAsync(second, "5555", 7));
        // The same user's second card replaced the first, so the first is no longer found.
        Assert.Equal(ServiceCardCheckResult.NotFound, (await _login.CheckAsync(first)).Result);

        _server.Down = true;
        // With the server down, no pending card is sent, so the count is 0.
        Assert.Equal(0, await _registration.SendPendingAsync());
        // Only the second card remains to send, because the replaced first card is no longer
        // pending.
        Assert.Single(await _cards.GetServiceCardsToSendAsync());
        // A failed sync returns -1 after the server's list call returns null.
        Assert.Equal(-1, await _sync.SyncApprovedCardsAsync());
        // The pending second card still logs in, because it is within its days before approval.
        Assert.Equal(ServiceCardCheckResult.Valid, (await _login.CheckAsync(second)).Result);
    }
}
