/*
 * Request for live values: an optional verification id, the current properties, a Key and a Filter
 * string.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;

public class VerificationLiveFieldsRequest
{
    public long? VerificationId { get; set; }
    public IEnumerable<Property> Properties { get; set; }
    public string Key { get; set; }
    public string Filter { get; set; }
}
