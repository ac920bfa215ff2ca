/*
 * Resolves a card token (the number an NFC wallet shows) into the real card number through the
 * processing server, for the main payment of the current client session, and reads the list of
 * virtual token BINs that the server keeps in the kiosk property VirtualTokensBinsList (BINs
 * separated by commas, semicolons or white space).
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Galdelin.Kiosk.Data.Enums;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Interfaces.KioskServices.Data;
using Galdelin.Kiosk.Interfaces.Providers;

namespace Galdelin.Kiosk.Services.Implementations;

public class CardTokenService(
    IPaymentsApiClient paymentsApiClient,
    Lazy<IClienveldeNixsContext> clienveldeNixsContextLazy,
    IKioskPropertyProvider kioskPropertyProvider) : ICardTokenService
{
    private static readonly char[] BinSeparators = [',', ';', ' ', '\t', '\r', '\n'];

    public async Task<CardTokenData> GetCardNumberFromToken(string cardToken, CancellationToken token = default)
    {
        long payId = clienveldeNixsContextLazy.Value.MainPayId;
        var card = await paymentsApiClient.GetCardNumberFromTokenAsync(payId, cardToken, token);
        return new CardTokenData(card?.RealCardNumber) { PayId = payId };
    }

    public Task<CardTokenData> GetCardNumberFromToken(global::Interfaces.CardData card, CancellationToken token = default) =>
        GetCardNumberFromToken(card.Number, token);

    public async Task<IList<string>> GetTokenBinsListAsync(CancellationToken token = default)
    {
        string bins = await kioskPropertyProvider.GetStringAsync(KioskPropertyKeys.VirtualTokensBinsList, string.Empty, token);
        return bins.Split(BinSeparators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
