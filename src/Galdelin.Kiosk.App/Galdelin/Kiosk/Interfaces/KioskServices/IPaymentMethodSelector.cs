/*
 * Exposes which payment methods are implemented, both as enum types and as integer ids, plus two
 * method flags and an attempt to auto-select the single available method.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Galdelin.Kiosk.Interfaces.KioskServices
{
    public interface IPaymentMethodSelector
    {
        public bool IsOtpMethodEnabled { get; }
        public bool IsCity24QrMethodEnabled { get; }

        public IReadOnlyCollection<PaymentMethodTypes> ImplemetedPaymentMethodTypes { get; }
        public IReadOnlyCollection<int> ImplemetedPaymentMethod { get; }

        Task<bool> TrySelectSingleAvailablePaymentMethod();
    }
}
