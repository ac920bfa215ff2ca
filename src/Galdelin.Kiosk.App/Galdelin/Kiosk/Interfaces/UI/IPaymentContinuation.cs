/*
 * Marks a popup after which a paused cash payment goes on: when such a popup closes over the
 * receive page, the page resumes the payment and the cash receiving.
 */
namespace Galdelin.Kiosk.Interfaces.UI;

public interface IPaymentContinuation
{
}
