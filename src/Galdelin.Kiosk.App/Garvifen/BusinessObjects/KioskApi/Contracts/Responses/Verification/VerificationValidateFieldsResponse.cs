/*
 * Outcome of validating verification fields: the properties sent back, a RefreshPage flag, header
 * visibility, the client's full name, the next page to load and an optional new verification id.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

public class VerificationValidateFieldsResponse : BaseApiResponse
{
    public IEnumerable<Property> Properties { get; set; }
    public bool RefreshPage { get; set; }
    public bool HideHeader { get; set; }
    public string ClientFullName { get; set; }
    public string LoadNextVerificationPage { get; set; }
    public long? NewVerificationId { get; set; }
}
