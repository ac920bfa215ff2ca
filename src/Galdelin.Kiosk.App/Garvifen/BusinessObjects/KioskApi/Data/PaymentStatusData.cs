/*
 * Payment status text plus a Found flag telling whether the payment was found.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data;

public class PaymentStatusData
{
    public string Status { get; set; }
    public bool Found { get; set; }
}
