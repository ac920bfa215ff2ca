/*
 * Sends one payout record to the server, either plainly or through the Zip-named variant.
 */
using Garvifen.BusinessObjects.Payouts;

namespace Galdelin.Kiosk.Interfaces.Network.Clients;

public interface IPayoutsApiClient
{
    Task SendPayoutAsync(Payout payout, CancellationToken token);
    Task SendPayoutZipAsync(Payout payout, CancellationToken token);
}
