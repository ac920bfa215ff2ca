/*
 * The verification types that the start-verification button draws in a style of their own (the
 * server's AllowedVerificationTypeId of a payment): account checks that continue after the ones
 * VerificationType lists, numbered after its last member (Manual = 26).
 */
namespace Galdelin.Kiosk.Data.Enums
{
    public enum VerificationTypes
    {
        CheckPaymailAccountAvailability = 27,
        GetPayBoxBenefitsInformation = 28
    }
}
