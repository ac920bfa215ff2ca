/*
 * Service card calls: registering a card, fetching the card list for a version string, looking
 * cards up by hash, and fetching a pepper string; cancellation is optional everywhere.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects.User;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IServiceCardApiClient
    {
        Task SendRegistrationAsync(ServiceCardRegistration registration, CancellationToken cancellationToken = default);
        Task<ServiceCardListResponse> GetCardsAsync(string version, CancellationToken cancellationToken = default);
        Task<List<ServiceCardInfo>> LookupAsync(string cardHash, CancellationToken cancellationToken = default);

        Task<string> GetPepperAsync(CancellationToken cancellationToken = default);
    }
}
