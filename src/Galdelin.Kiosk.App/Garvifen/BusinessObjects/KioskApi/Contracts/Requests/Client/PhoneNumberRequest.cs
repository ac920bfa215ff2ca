/*
 * Request carrying a single phone number string.
 */
namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Client
{
    public class PhoneNumberRequest
    {
        public string PhoneNumber { get; set; }
    }
}
