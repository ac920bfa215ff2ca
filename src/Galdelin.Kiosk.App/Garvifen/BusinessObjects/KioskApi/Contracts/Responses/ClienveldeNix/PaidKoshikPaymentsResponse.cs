/*
 * Response carrying a sequence of PaidPaymentBatch entries.
 */
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;

public class PaidKoshikPaymentsResponse : BaseApiResponse
{
    public IEnumerable<PaidPaymentBatch> PaymentBatches { get; set; }
}
