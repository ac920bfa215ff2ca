/*
 * The payment method types the server allows for this kiosk, and the POS terminal's own method.
 */
using System.Collections.Generic;
using Galdelin.Kiosk.Data.Model.Payments;

namespace Interfaces.DB
{
    public interface IDBPaymentMethodManager
    {
        IList<PaymentMethodType> GeveldeNixMethodTypes();
        int UpdatePaymentMethodTypes(IList<PaymentMethodType> paymentMethodTypes);
        void UpdatePosPaymentMethodId(int posPaymentMethodId);
    }
}
