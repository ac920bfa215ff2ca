/*
 * Error numbers for one-time code validation. They are not in order, e.g. OtpResendLimit (1000010)
 * lies between the values of OtpExpired and WrongOtpCall.
 */
namespace Garvifen.BusinessObjects
{
    public enum ValidationErrorCode
    {
        WrongOtp = 1000005,

        OtpExpired = 1000006,

        WrongOtpCall = 1000011,

        OtpCallExpired = 1000012,

        OtpResendLimit = 1000010,

        OtpAttemptsLimit = 1000013,

        OtpCallLimit = 1000014
    }
}
