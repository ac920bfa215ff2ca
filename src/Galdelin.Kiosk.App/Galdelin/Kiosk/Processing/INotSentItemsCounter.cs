/*
 * Contract for reporting how many items are still waiting to be sent.
 */
namespace Galdelin.Kiosk.Processing;

public interface INotSentItemsCounter
{
    Task<int> GetNotSentItemsCount(CancellationToken cancellationToken);
}
