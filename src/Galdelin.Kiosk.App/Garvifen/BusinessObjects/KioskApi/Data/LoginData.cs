/*
 * Phone number and password pair submitted to log in.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data;

public class LoginData
{
    public string PhoneNumber { get; set; }
    public string Password { get; set; }
}
