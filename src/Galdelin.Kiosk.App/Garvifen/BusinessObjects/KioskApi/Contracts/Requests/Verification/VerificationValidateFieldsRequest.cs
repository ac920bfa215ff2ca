/*
 * Submits filled properties for validation with an optional verification id and the shared
 * VerificationFields selection.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;

public class VerificationValidateFieldsRequest
{
    public long? VerificationId { get; set; }
    public IEnumerable<Property> Properties { get; set; }
    public VerificationFields Fields { get; set; }
}
