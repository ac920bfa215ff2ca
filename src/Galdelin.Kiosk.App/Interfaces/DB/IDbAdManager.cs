/*
 * The advertisements stored for the kiosk: the active ones, replacing them from the server, and
 * counting down a shown ad's remaining displays.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects.Ad;

namespace Interfaces.DB
{
    public interface IDbAdManager
    {
        Task<List<TerminalAd>> GetActiveAdsAsync(CancellationToken token = default);
        Task UpdateAdsAsync(IList<TerminalAd> ads, IReadOnlyCollection<int>? removedAdIds = null, bool deactivateCurrent = false, CancellationToken token = default);
        Task DecrementDisplayAmountOfAdAsync(int adId, CancellationToken token = default);
    }
}
