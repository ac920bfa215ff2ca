/*
 * Registration payload: the session identifier, chosen password, name and email, the nullable
 * personal-data consent flag and date, and a verification code.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data;

public class RegisterClientData
{
    public string SessionGuid
    {
        get;
        set;
    }
    public string Password { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public bool? PersonalDataProcessingAgree { get; set; }
    public DateTime? PersonalDataProcessingAgreeDate { get; set; }
    public string VerificationCode { get; set; }
}
