/*
 * Failure reasons for confirming a non-cash payment; PaymentNotFound is zero.
 */
namespace Garvifen.BusinessObjects.NonCashPayments
{
    public enum NcpConfirmError
    {
        PaymentNotFound,
        RequisitesValidationFailed,
        RepeatedConfirmationNotAllowed,
        PaymentAlreadyConfirmed,
        InternalError,
    }
}
