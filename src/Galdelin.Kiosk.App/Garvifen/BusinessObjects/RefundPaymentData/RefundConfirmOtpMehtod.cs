/*
 * Ways a refund confirmation code is sent; each value is fixed explicitly.
 */
namespace Garvifen.BusinessObjects.RefundPaymentData
{
    public enum RefundConfirmOtpMehtod
    {
        Unknown = 0,
        Sms     = 1,
        Call    = 2,
        IvrCall = 3,
        TelegramCode = 4
    }
}
