/*
 * Supplies the open time of a payment as a DateTime, the same type ICommissionProcessor takes as
 * paymentDate.
 */
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Galdelin.Kiosk.Common.Interfaces.Providers;

public interface IPaymentTimeProvider
{
    DateTime GetPayOpenTime(IClienveldeNix payment);
}
