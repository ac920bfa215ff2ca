/*
 * Receipt text for one payment; AllowPrint defaults to true unless set to false.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data.Receipt;

public class PaymentReceipt
{
    public long PayId { get; set; }
    public string Receipt { get; set; }
    public bool AllowPrint { get; set; } = true;
}
