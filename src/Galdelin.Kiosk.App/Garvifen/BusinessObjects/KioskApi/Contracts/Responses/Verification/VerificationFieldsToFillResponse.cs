/*
 * Returns the properties a verification page must show, whether to hide its header, the next page
 * to load, and an optional new verification id.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

public class VerificationFieldsToFillResponse : BaseApiResponse
{
    public IEnumerable<Property> Properties { get; set; }
    public bool HideHeader { get; set; }
    public string LoadNextVerificationPage { get; set; }
    public long? NewVerificationId { get; set; }
}
