/*
 * Holds the outcome of one login card check: the result code, the stored record and hash once the
 * lookup got that far, and whether the card passed only through the unconfirmed-registration
 * window.
 */
namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

using global::Interfaces.DB;

public class ServiceCardCheck
{
    public ServiceCardCheckResult Result { get; set; }

    public ServiceCardRecord? Card { get; set; }

    public string? CardHash { get; set; }

    public bool IsUnapproved { get; set; }
}
