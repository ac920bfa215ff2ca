/*
 * Converts payment enums to and from integer ids by plain casts, and checks cash membership
 * against PaymentMethodTypesData.
 */
namespace Galdelin.Kiosk.Data.Enums;

public static class PaymentMethodTypesIdExtensions
{
    public static int GetId(this PaymentMethodTypes paymentMethod) => (int)paymentMethod;

    /// <summary>
    /// PaymentMethod numbers differ from PaymentMethodTypes numbers: Qr is 5 here but 3 there, so
    /// ids from the two enums are not interchangeable.
    /// </summary>
    public static int GetId(this PaymentMethod paymentMethod) => (int)paymentMethod;

    /// <summary>
    /// Written as type.Equals(3), the call binds to the instance Enum.Equals(object), so this
    /// method is reached through the class name.
    /// </summary>
    public static bool Equals(this PaymentMethodTypes paymentMethod, int payMethodTypeId) => payMethodTypeId == paymentMethod.GetId();

    /// <summary>
    /// The cast does no range check, so 42 yields an unnamed PaymentMethodTypes value.
    /// </summary>
    public static PaymentMethodTypes GetEnumPaymentMethodTypes(this int paymentMethodTypeId) => (PaymentMethodTypes)paymentMethodTypeId;

    public static bool IsCashMethod(this PaymentMethodTypes? paymentMethodType) => paymentMethodType != null &&
            PaymentMethodTypesData.CashTypes.Contains((PaymentMethodTypes)paymentMethodType);
}
