/*
 * Identifies a payment template by id, together with an IsMultiple flag.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;

public class PaymentTemplateIdRequest
{
    public int PaymentTemplateId { get; set; }
    public bool IsMultiple { get; set; }
}
