/*
 * Certificate kinds: only PaymentSign is defined, at 1, so 0 has no name.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum CertificateType
{
    PaymentSign = 1,

    // Other names the callers use for the members above.
    Sign = PaymentSign
}
