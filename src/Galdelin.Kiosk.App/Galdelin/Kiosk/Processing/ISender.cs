/*
 * Contract for fetching an item to send, given the ids that failed, and sending it through a
 * payments client.
 */
using Galdelin.Kiosk.Integration.Api;

namespace Galdelin.Kiosk.Processing;

public interface ISender<TId, TValue>
{
    Task<TValue> GetItemToSend(List<TId> failedSend, CancellationToken cancellationToken);

    Task<bool> SendItem(TValue item, IPaymentsApiClient client, CancellationToken cancellationToken);
}
