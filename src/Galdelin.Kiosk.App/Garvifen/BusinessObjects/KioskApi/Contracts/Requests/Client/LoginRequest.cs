/*
 * Phone number and password submitted to log in.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client;

public class LoginRequest
{
    public string PhoneNumber { get; set; }
    public string Password { get; set; }
}
