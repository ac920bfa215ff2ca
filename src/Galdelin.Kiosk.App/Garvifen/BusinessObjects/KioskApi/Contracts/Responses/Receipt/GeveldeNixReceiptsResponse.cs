/*
 * Response holding a list of PaymentReceipt entries, each with its own print permission.
 */
using Garvifen.BusinessObjects.KioskApi.Data.Receipt;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Receipt;

public class GeveldeNixReceiptsResponse : BaseApiResponse
{
    public List<PaymentReceipt> PaymentReceipts { get; set; }
}
