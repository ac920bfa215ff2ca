/*
 * Registers a card and PIN for a user on the kiosk, and later uploads the pending registrations.
 * RegisterAsync checks settings, card and PIN, hashes both, trims the user's cards and saves a
 * pending record with a new RegistrationId; the login check accepts that record as unconfirmed for
 * a limited window. SendPendingAsync, called separately, sends the stored pending records to the
 * server one at a time and marks each one as sent.
 */
namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

using Common.Interfaces.Events;
using Data.Enums;
using Integration.Api;
using global::Interfaces;
using global::Interfaces.DB;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.User;

public class ServiceCardRegistrationService(
    IDBServiceCardManager cards,
    IServiceCardSettings settings,
    IServiceCardApiClient api,
    IEventLogService events,
    ILogger<ServiceCardRegistrationService> logger)
{
    public const int MinPinLength = 4;

    public const int MaxPinLength = 8;

    private readonly IDBServiceCardManager _cards = cards;
    private readonly IServiceCardSettings _settings = settings;
    private readonly IServiceCardApiClient _api = api;
    private readonly IEventLogService _events = events;
    private readonly ILogger<ServiceCardRegistrationService> _logger = logger;

    /// <summary>
    /// Accepts only 4 to 8 ASCII digits: "0420" passes, while "123" and "12a4" fail. Digits from
    /// other scripts are also rejected, because only '0' to '9' pass.
    /// </summary>
    public static bool IsValidPin( string? pin )
    {
        if ( string.IsNullOrEmpty(pin) || pin.Length < MinPinLength || pin.Length > MaxPinLength )
        {
            return false;
        }

        foreach ( var ch in pin )
        {
            if ( ch is < '0' or > '9' )
            {
                return false;
            }
        }

        return true;
    }

    public async Task<bool> IsEnabledAsync( CancellationToken cancellationToken = default ) =>
        !(await _settings.GetCardLoginDisabledAsync(cancellationToken));

    /// <summary>
    /// A missing card or a non-token card is always allowed. A token is allowed only while tokens
    /// are not disabled.
    /// </summary>
    public async Task<bool> IsAllowedAsync( CardData? card, CancellationToken cancellationToken = default ) =>
        card?.IsToken != true || !await _settings.GetTokensDisabledAsync(cancellationToken);

    /// <summary>
    /// The checks run in a fixed order and the first one that fails sets the result, so a kiosk
    /// with card login disabled reports Disabled even for an empty card.
    /// </summary>
    public async Task<ServiceCardRegisterResult> RegisterAsync( CardData? card, string? pin, int userId, CancellationToken cancellationToken = default )
    {
        if ( !await IsEnabledAsync(cancellationToken) )
        {
            return ServiceCardRegisterResult.Disabled;
        }

        if ( !await IsAllowedAsync(card, cancellationToken) )
        {
            return ServiceCardRegisterResult.Token;
        }

        if ( card is null || string.IsNullOrEmpty(card.Number) )
        {
            return ServiceCardRegisterResult.EmptyCard;
        }

        if ( !IsValidPin(pin) )
        {
            return ServiceCardRegisterResult.InvalidPin;
        }

        var pepper = await _settings.GetPepperAsync(cancellationToken);
        if ( pepper is null || pepper.Length == 0 )
        {
            return ServiceCardRegisterResult.PepperMissing;
        }

        // Each registration gets its own random salt, so the same PIN on two cards gives different
        // hashes.
        var salt = ServiceCardCrypto.NewSalt();
        var cardHash = ServiceCardCrypto.HashCard(card.Number, pepper);
        var maxCards = await _settings.GetMaxCardsPerUserAsync(cancellationToken);

        // A limit of 0 skips trimming. Otherwise maxCards - 1 is passed, leaving room for the card
        // saved next; with the default limit of 1, that value is 0.
        if ( maxCards > 0 )
        {
            await _cards.TrimServiceCardsOfUserAsync(userId, cardHash, maxCards - 1, cancellationToken);
        }

        // RegisteredAt is stored in UTC, matching the clock the login check uses for the
        // unconfirmed window. The new RegistrationId of 32 hex characters marks the record as a
        // local registration for that check.
        await _cards.SavePendingServiceCardAsync(new ServiceCardRecord
        {
            CardHash = cardHash,
            PinHash = ServiceCardCrypto.HashPin(pin, salt),
            PinSalt = Convert.ToBase64String(salt),
            UserId = userId,
            RegisteredAt = DateTime.UtcNow,
            RegistrationId = Guid.NewGuid().ToString("N"),
            IsToken = card.IsToken,
        }, cancellationToken);

        // The log entry names only the user and the hash fingerprint, never the card number or
        // PIN.
        await _events.AddToEventLogAsync(
            EventSource.Operator,
            EventCode.ServiceCardRegisteredLocally,
            $"Користувач: {userId}; карта: {ServiceCardCrypto.Fingerprint(cardHash)}",
            cancellationToken);

        return ServiceCardRegisterResult.Ok;
    }

    public async Task<int> SendPendingAsync( CancellationToken cancellationToken = default )
    {
        var pending = await _cards.GetServiceCardsToSendAsync(cancellationToken);
        if ( pending is null || pending.Count == 0 )
        {
            return 0;
        }

        // The loop stops at the first failure. Cards already sent stay marked, the rest stay
        // pending for a later call, and the return value counts only the cards sent in this call;
        // cancellation is not caught and passes up to the caller.
        var sent = 0;
        try
        {
            foreach ( var card in pending )
            {
                await _api.SendRegistrationAsync(new ServiceCardRegistration
                {
                    RegistrationId = card.RegistrationId,
                    CardHash = card.CardHash,
                    PinHash = card.PinHash,
                    PinSalt = card.PinSalt,
                    UserId = card.UserId,
                    RegisteredAt = card.RegisteredAt,
                    IsToken = card.IsToken,
                }, cancellationToken);

                // A card is marked only after the API call returns, so a card whose send threw is
                // not marked.
                await _cards.MarkServiceCardSentAsync(card.CardHash, card.RegistrationId, cancellationToken);

                sent++;
            }
        }
        catch ( Exception e ) when ( e is not OperationCanceledException )
        {
            _logger.LogWarning("Не вдалося відправити реєстрацію картки на сервер, спробуємо пізніше: {Message}", e.Message);
        }

        return sent;
    }
}
