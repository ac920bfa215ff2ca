/*
 * Update for one template detail line, located by ClientTemplateDetailsId and ClientTemplateId,
 * carrying the new service id, amount and Data string.
 */
using Garvifen.BusinessObjects.Validation;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClienveldeNix;

public class UpdatePaymentTemplateRequest
{
    public int ClientTemplateDetailsId { get; set; }
    public int ClientTemplateId { get; set; }
    public int ServiceId { get; set; }
    public decimal Amount { get; set; }
    public string Data { get; set; }
}
