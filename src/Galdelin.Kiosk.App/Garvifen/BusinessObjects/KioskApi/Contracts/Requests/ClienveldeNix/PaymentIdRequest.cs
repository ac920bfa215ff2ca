/*
 * Request identifying one payment by its long PaymentId.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;

public class PaymentIdRequest
{
    public long PaymentId { get; set; }
}
