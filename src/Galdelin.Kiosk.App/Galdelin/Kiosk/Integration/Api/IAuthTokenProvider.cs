/*
 * Supplies an authentication token asynchronously; the cancellation token is required.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Integration.Api
{
    public interface IAuthTokenProvider
    {
        Task<string> GetTokenAsync(CancellationToken token);
    }
}
