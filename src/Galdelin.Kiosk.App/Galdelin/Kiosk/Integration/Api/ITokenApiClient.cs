/*
 * Fetches a ShortToken from the server; cancellation is optional.
 */
using System.Threading;
using System.Threading.Tasks;
using Garvifen.BusinessObjects;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface ITokenApiClient
    {
        Task<ShortToken> GetTokenAsync(CancellationToken cancellationToken = default);
    }
}
