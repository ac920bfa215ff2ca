/*
 * Resolves either a card token string or a CardData record into CardTokenData, and lists token
 * BINs. Every call is asynchronous and can be cancelled.
 */
using Galdelin.Kiosk.Interfaces.KioskServices.Data;

namespace Galdelin.Kiosk.Interfaces.KioskServices
{
    public interface ICardTokenService
    {
        Task<CardTokenData> GetCardNumberFromToken(string cardToken, CancellationToken token = default);
        Task<Galdelin.Kiosk.Interfaces.KioskServices.Data.CardTokenData> GetCardNumberFromToken(global::Interfaces.CardData card, System.Threading.CancellationToken token = default);
        Task<IList<string>> GetTokenBinsListAsync(CancellationToken token = default);
    }
}
