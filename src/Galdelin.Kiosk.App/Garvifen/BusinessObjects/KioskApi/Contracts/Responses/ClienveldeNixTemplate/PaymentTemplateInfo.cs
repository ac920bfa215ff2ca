/*
 * Row count plus a sequence of string dictionaries describing payment templates.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.ClienveldeNixTemplate;

public class PaymentTemplateInfo
{
    public int Rows { get; set; }
    public IEnumerable<Dictionary<string, string>> PaymentTemplatesInfo { get; set; }
}
