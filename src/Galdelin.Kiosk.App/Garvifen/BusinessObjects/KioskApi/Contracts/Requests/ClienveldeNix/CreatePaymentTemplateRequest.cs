/*
 * Create-template request with a name and detail lines; PaymentDetails starts as an empty list
 * rather than null.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;

public class CreatePaymentTemplateRequest
{
    public string Name { get; set; }
    public IEnumerable<PaymentTemplateDetails> PaymentDetails { get; set; } = new List<PaymentTemplateDetails>();
}
