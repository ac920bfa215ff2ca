/*
 * Adds fetching one specific item by its id to the ISender contract.
 */
namespace Galdelin.Kiosk.Processing;

public interface IConcreteSender<TId, TValue> : ISender<TId, TValue>
{
    Task<TValue> GetItemToSend(TId id, CancellationToken cancellationToken);
}
