/*
 * Password change input: the old password and the new one entered twice.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

public class ChangePasswordRequest
{
    public string OldPassword { get; set; }
    public string NewPassword { get; set; }
    public string NewPasswordRepeat { get; set; }
}
