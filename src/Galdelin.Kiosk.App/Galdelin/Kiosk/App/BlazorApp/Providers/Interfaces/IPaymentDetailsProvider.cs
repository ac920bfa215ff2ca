/*
 * Async contract for payment detail lists. Each call takes an optional client payment and a
 * cancellation token. Along with the message detail keys, it offers full detail lists,
 * dictionary-style payment details, and top-N forms whose topCount defaults to 5 and which return
 * a HasMore flag alongside the items.
 */
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces.Data;
using Galdelin.Kiosk.Common.Interfaces.ClientService;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces
{
    public interface IPaymentDetailsProvider
    {
        IReadOnlyCollection<string> MessegeDetailsKeys { get; }

        Task<IList<DetailsData>> GetDetailsDataAsync(IClienveldeNix? clienveldeNix = null, CancellationToken token = default);
        Task<IList<DetailsData>> GetDetailsInfoDataAsync(IClienveldeNix? clienveldeNix = null, CancellationToken token = default);
        Task<(bool HasMore, IList<DetailsData> Items)> GetDetailsInfoDataAsync(IClienveldeNix? clienveldeNix = null, int topCount = 5, CancellationToken token = default);
        Task<IList<PaymentDetailsDictionaryInfo>> GeveldeNixDetailsAsync(IClienveldeNix? clienveldeNix = null, CancellationToken token = default);
        Task<(bool HasMore, IList<DetailsData> Items)> GetTopDetailsDataAsync(IClienveldeNix? clienveldeNix = null, int topCount = 5, CancellationToken token = default);
    }
}
