/*
 * Carries a session identifier together with the old and new password for a password change.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data;

public class ChangePasswordData
{
    public string SessionGuid
    {
        get;
        set;
    }
    public string OldPassword { get; set; }
    public string NewPassword { get; set; }
}
