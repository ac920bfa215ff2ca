/*
 * Profile edit payload carrying the session identifier with the new name, email and the nullable
 * personal-data consent flag and date.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data;

public class EditClientData
{
    public string SessionGuid
    {
        get;
        set;
    }
    public string Name { get; set; }
    public string Email { get; set; }
    public bool? PersonalDataProcessingAgree { get; set; }
    public DateTime? PersonalDataProcessingAgreeDate { get; set; }
}
