/*
 * Stores bill-return records that tie a cassette id to an optional payment id and denomination.
 * Records are later fetched as unsent, marked sent singly or in bulk, and purged by send date.
 */
namespace Galdelin.Kiosk.Interfaces.DB;

public interface IBillsReturnHistoryManager
{
    Task AddReturnBillToHistoryAsync(long cassId, long? payId, decimal? denom, DateTime? returnedAt = null,
        CancellationToken cancellationToken = default);

    Task DeleteBillsReturnHistoryWithSendDateBeforeAsync(DateTime dateTime, CancellationToken cancellationToken = default);
    
    Task<List<Galdelin.Kiosk.Data.Model.Kiosks.BillsReturnHistory>> GetReturnBillToHistoryToSendAsync(CancellationToken cancellationToken = default);
    
    Task MarkReturnBillAsSentAsync(long returnBillId, CancellationToken cancellationToken = default);
    
    Task MarkReturnBillAsSentAsync(IEnumerable<long> returnBillIds, CancellationToken cancellationToken = default);
}
