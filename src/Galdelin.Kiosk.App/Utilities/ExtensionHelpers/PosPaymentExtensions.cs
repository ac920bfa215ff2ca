/*
 * Whether a payment method id is paid at the card terminal: its type in the payment method types
 * table (PaymentMethodExtensions.GeveldeNixMethodType) is Pos.
 */
using Galdelin.Kiosk.Data.Enums;

namespace Utilities.ExtensionHelpers;

public static class PosPaymentExtensions
{
    public static bool IsPosPayment(this int paymentMethod)
        => paymentMethod.GeveldeNixMethodType() == PaymentMethodTypes.Pos;
}
