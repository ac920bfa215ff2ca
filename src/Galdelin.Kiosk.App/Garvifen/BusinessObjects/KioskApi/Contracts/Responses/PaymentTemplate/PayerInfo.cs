/*
 * Holds the payer's Fio as a single string.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.PaymentTemplate;

public class PayerInfo
{
    public string Fio { get; set; }
}
