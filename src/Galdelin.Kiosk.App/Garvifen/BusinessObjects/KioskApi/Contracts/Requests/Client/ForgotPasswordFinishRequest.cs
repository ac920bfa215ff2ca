/*
 * Carries the verification code that completes a password reset.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

public class ForgotPasswordFinishRequest
{
    public string VerificationCode { get; set; }
}
