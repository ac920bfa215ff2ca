/*
 * Reads the card login settings from kiosk properties and the pepper from the card store, and
 * turns missing or malformed values into fixed defaults. Nothing is cached, so each call reads the
 * current value.
 */
namespace Galdelin.Kiosk.AuthorizeLocker.ServiceCards;

using Data.Enums;
using global::Interfaces.DB;
using Interfaces.Providers;

public class ServiceCardSettings : IServiceCardSettings
{
    private readonly IKioskPropertyProvider _properties;
    private readonly IDBServiceCardManager _cards;

    public ServiceCardSettings( IKioskPropertyProvider properties, IDBServiceCardManager cards )
    {
        _properties = properties;
        _cards = cards;
    }

    public async Task<bool> GetRequirePinAsync( CancellationToken cancellationToken = default )
    {
        var raw = await _properties.GetStringAsync(KioskPropertyKeys.ServiceCardRequirePin, string.Empty, cancellationToken);

        // Requiring a PIN is the default: an empty or unparsable value gives true, and only a
        // value bool.TryParse reads as false, such as "false" or "False", turns it off.
        return string.IsNullOrEmpty(raw) || !bool.TryParse(raw, out var parsed) || parsed;
    }

    public async Task<bool> GetTokensDisabledAsync( CancellationToken cancellationToken = default )
    {
        var raw = await _properties.GetStringAsync(KioskPropertyKeys.ServiceCardTokensDisabled, string.Empty, cancellationToken);

        // Only the exact string "1" disables; values such as "true" or " 1" leave it enabled.
        return raw == "1";
    }

    public async Task<bool> GetCardLoginDisabledAsync( CancellationToken cancellationToken = default )
    {
        var raw = await _properties.GetStringAsync(KioskPropertyKeys.ServiceCardLoginDisabled, string.Empty, cancellationToken);

        return raw == "1";
    }

    public async Task<int> GetMaxCardsPerUserAsync( CancellationToken cancellationToken = default )
    {
        var raw = await _properties.GetStringAsync(KioskPropertyKeys.ServiceCardMaxPerUser, string.Empty, cancellationToken);

        // Negative or unparsable values fall back to 1. A value of 0 is kept, and RegisterAsync
        // then skips trimming.
        return int.TryParse(raw, out var value) && value >= 0 ? value : 1;
    }

    public async Task<byte[]?> GetPepperAsync( CancellationToken cancellationToken = default )
    {
        var raw = await _cards.GetServiceCardPepperAsync(cancellationToken);
        if ( string.IsNullOrEmpty(raw) )
        {
            return null;
        }

        try
        {
            var pepper = Convert.FromBase64String(raw);
            // A pepper that is not valid Base64, or that decodes to fewer than MinPepperLength
            // bytes, is reported as missing. Callers then return PepperMissing instead of getting
            // an exception from HashCard.
            return pepper.Length >= ServiceCardCrypto.MinPepperLength ? pepper : null;
        }
        catch ( FormatException )
        {
            return null;
        }
    }
}
