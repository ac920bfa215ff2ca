/*
 * Response carrying a single Payment object.
 */
using Garvifen.BusinessObjects.Payments;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNix;

public class PaymentStatusResponse : BaseApiResponse
{
    public Payment Payment { get; set; }
}
