/*
 * Response carrying a sequence of PaymentBatchCode entries.
 */
using Garvifen.BusinessObjects.Client;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;

public class KoshikCodesResponse : BaseApiResponse
{
    public IEnumerable<PaymentBatchCode> PaymentBatchCodes { get; set; }
}
