/*
 * Describes the card login settings, read asynchronously, and the result codes for card checks and
 * card registration.
 */
namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

/// <summary>
/// Settings for service card login.
/// </summary>
public interface IServiceCardSettings
{
    Task<bool> GetRequirePinAsync(CancellationToken cancellationToken = default);
    Task<bool> GetTokensDisabledAsync(CancellationToken cancellationToken = default);
    Task<bool> GetCardLoginDisabledAsync(CancellationToken cancellationToken = default);
    Task<int> GetMaxCardsPerUserAsync(CancellationToken cancellationToken = default);
    /// <summary>Service card hashing pepper.</summary>
    Task<byte[]> GetPepperAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Outcome of checking a presented card, and only Ok allows the locker to open.
/// </summary>
public enum ServiceCardCheckResult
{
    /// <summary>Card is approved, locker may be opened.</summary>
    Ok,
    /// <summary>Service card login is turned off.</summary>
    Disabled,
    /// <summary>Card hashing pepper is not available, hashes can not be computed.</summary>
    PepperMissing,
    /// <summary>Card is a token.</summary>
    Token,
    /// <summary>Card is not found.</summary>
    Unknown,
    /// <summary>Card is found, but not approved yet.</summary>
    NotActive,
    /// <summary>Approval is expired.</summary>
    Expired,
    /// <summary>Card is registered on this kiosk, but the server has not approved it within the
    /// unapproved login window.</summary>
    Unapproved,

    // Other names the login page uses for the members above.
    Valid = Ok,
    NotFound = Unknown,
    Revoked = NotActive,
    PepperUnavailable = PepperMissing,
    SyncFailed = Unapproved
}

/// <summary>
/// Outcome of registering a card, sharing the Disabled, PepperMissing and Token cases with the
/// check result and adding EmptyCard and InvalidPin.
/// </summary>
public enum ServiceCardRegisterResult
{
    Ok,
    Disabled,
    PepperMissing,
    Token,
    EmptyCard,
    InvalidPin,

    // Other names the registration page uses for the members above.
    Success = Ok,
    NotConfigured = PepperMissing,
    Forbidden = Token
}
