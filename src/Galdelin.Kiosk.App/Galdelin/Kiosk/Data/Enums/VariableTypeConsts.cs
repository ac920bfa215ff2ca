/*
 * Groups VariableType values into sets and tests membership through extension methods.
 */
namespace Galdelin.Kiosk.Data.Enums;

public static class VariableTypeConsts
{
    /// <summary>
    /// ValidateAndPayment is in both the payment-param set and the property set, and
    /// _accNumPropertyTypes is the property set without it.
    /// </summary>
    private static HashSet<VariableType> _paymentParamTypes = [VariableType.PaymentParam, VariableType.ValidateAndPayment];
    private static HashSet<VariableType> _propertyTypes = [VariableType.ValidateOnly, VariableType.UserInput, VariableType.ValidateAndPayment];
    private static HashSet<VariableType> _accNumPropertyTypes = [VariableType.ValidateOnly, VariableType.UserInput];
    /// <summary>
    /// Only the reference is readonly, so adding to this public set changes what
    /// IsPropertyTypesToShow returns.
    /// </summary>
    public static readonly HashSet<VariableType> PropertyTypesToShow = [VariableType.ValidateOnly, VariableType.UserInput, VariableType.DisplayOnly, VariableType.ValidateAndPayment];

    /// <summary>
    /// IsIsPaymentParam is true only for PaymentParam (3) and ValidateAndPayment (6).
    /// </summary>
    public static bool IsIsPaymentParam(this VariableType type)                 => _paymentParamTypes.Contains(type);
    public static bool IsProperty(this VariableType type)                       => _propertyTypes.Contains(type);
    public static bool IsAccNumProperty(this VariableType type)                 => _accNumPropertyTypes.Contains(type);
    public static bool IsPropertyTypesToShow(this VariableType type)            => PropertyTypesToShow.Contains(type);
}
