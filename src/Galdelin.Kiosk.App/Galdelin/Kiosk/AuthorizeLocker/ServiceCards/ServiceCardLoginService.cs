/*
 * Decides whether a presented card may log in. It checks the settings first, then hashes the card
 * number with the pepper and looks it up; the record's mode, active flag and registration state
 * then choose the result. The returned ServiceCardCheck carries the record and hash, so callers
 * can check the PIN with VerifyPin and log with BuildEventDetails without the card number.
 * Settings are read again on every call.
 */
namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

using global::Interfaces;
using global::Interfaces.DB;

public class ServiceCardLoginService(IDBServiceCardManager cards, IServiceCardSettings settings)
{
    public static readonly TimeSpan UnapprovedLoginWindow = TimeSpan.FromDays(7);

    private readonly IDBServiceCardManager _cards = cards;
    private readonly IServiceCardSettings _settings = settings;

    /// <summary>
    /// A replaceable clock for the unconfirmed window. It must return UTC, because RegisterAsync
    /// stores RegisteredAt from DateTime.UtcNow.
    /// </summary>
    public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

    public async Task<bool> IsEnabledAsync( CancellationToken cancellationToken = default ) =>
        !(await _settings.GetCardLoginDisabledAsync(cancellationToken));

    public Task<bool> RequirePinAsync( CancellationToken cancellationToken = default ) =>
        _settings.GetRequirePinAsync(cancellationToken);

    public async Task<ServiceCardCheck> CheckAsync( CardData? card, CancellationToken cancellationToken = default )
    {
        if ( await _settings.GetCardLoginDisabledAsync(cancellationToken) )
        {
            return new ServiceCardCheck { Result = ServiceCardCheckResult.Disabled };
        }

        // A missing card counts as not a token, so it passes here and ends as Unknown further
        // down.
        var isToken = card?.IsToken == true;
        if ( isToken && await _settings.GetTokensDisabledAsync(cancellationToken) )
        {
            return new ServiceCardCheck { Result = ServiceCardCheckResult.Token };
        }

        // With ServiceCardSettings, a pepper shorter than the minimum already comes back as null,
        // so a pepper that passes here is long enough that HashCard does not throw.
        var pepper = await _settings.GetPepperAsync(cancellationToken);
        if ( pepper is null || pepper.Length == 0 )
        {
            return new ServiceCardCheck { Result = ServiceCardCheckResult.PepperMissing };
        }

        if ( card is null || string.IsNullOrEmpty(card.Number) )
        {
            return new ServiceCardCheck { Result = ServiceCardCheckResult.Unknown };
        }

        var hash = ServiceCardCrypto.HashCard(card.Number, pepper);
        var record = await _cards.FindServiceCardAsync(hash, cancellationToken);
        if ( record is null )
        {
            // The hash is returned even for an unknown card, so the log entry can show its
            // fingerprint.
            return new ServiceCardCheck { Result = ServiceCardCheckResult.Unknown, CardHash = hash };
        }

        // Карта має підходити під свій режим: звичайна картка не приймається як токен і навпаки
        if ( record.IsToken != card.IsToken )
        {
            return new ServiceCardCheck { Result = ServiceCardCheckResult.NotActive, Card = record, CardHash = hash };
        }

        // Локально зареєстрована, але ще не підтверджена сервером картка приймається впродовж вікна
        // після реєстрації
        var unapproved = !record.IsActive && IsLocalUnapprovedWithinWindow(record);
        // Example: an inactive record with no ApprovedAt and a RegistrationId, registered 3 days
        // ago, gives Ok with IsUnapproved set. The same record 8 days old gives Unapproved, and an
        // inactive record with no RegistrationId gives NotActive.
        var result = record.IsActive || unapproved
            ? ServiceCardCheckResult.Ok
            : IsLocalUnapproved(record) ? ServiceCardCheckResult.Unapproved : ServiceCardCheckResult.NotActive;

        return new ServiceCardCheck
        {
            Result = result,
            Card = record,
            CardHash = hash,
            IsUnapproved = unapproved && !record.IsActive,
        };
    }

    /// <summary>
    /// A record with ApprovedAt set never counts as locally unapproved, so if it is inactive it
    /// ends as NotActive.
    /// </summary>
    private static bool IsLocalUnapproved( ServiceCardRecord record ) =>
        !record.ApprovedAt.HasValue && !string.IsNullOrEmpty(record.RegistrationId);

    /// <summary>
    /// The window includes its end: exactly 7 days after RegisteredAt still passes.
    /// </summary>
    private bool IsLocalUnapprovedWithinWindow( ServiceCardRecord record ) =>
        IsLocalUnapproved(record) && UtcNow() - record.RegisteredAt <= UnapprovedLoginWindow;

    /// <summary>Деталі події журналу: без номера картки (лише відбиток). Вказує ідентифікатор
    /// реєстрації (RegistrationId) і чи вимагає вхід ПІН.</summary>
    public static string BuildEventDetails( ServiceCardCheck check, bool requirePin )
    {
        // Only the 8-character fingerprint of the hash goes into the text, and a null hash gives
        // an empty fingerprint.
        var details = $"; вхід: Card; Card: {ServiceCardCrypto.Fingerprint(check.CardHash ?? string.Empty)}";
        if ( check.Card is not null && !string.IsNullOrEmpty(check.Card.RegistrationId) )
        {
            details += $"; RegistrationId: {check.Card.RegistrationId}";
        }

        details += $"; PIN: {(requirePin ? "так" : "ні")}";
        if ( check.IsUnapproved )
        {
            details += "; не підтверджена";
        }

        return details;
    }

    // Без картки ввести ПІН неможливо, тож PIN без картки не розглядається
    public static bool VerifyPin( ServiceCardRecord? card, string? pin ) =>
        card is not null && ServiceCardCrypto.VerifyPin(pin ?? string.Empty, card.PinSalt, card.PinHash);
}
