/*
 * One template line: a service id, an amount and a free-form Data string.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;

public class PaymentTemplateDetails
{
    public int ServiceId { get; set; }
    public decimal Amount { get; set; }
    public string Data { get; set; }
}
