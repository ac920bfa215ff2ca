/*
 * Returns a list of LiveValue entries grouped under one OwnerKey for live field updates.
 */
using Garvifen.BusinessObjects.GenericPageProperties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Verification;

public class VerificationLiveFieldsResponse : BaseApiResponse
{
    public string OwnerKey { get; set; }
    public List<LiveValue> Values { get; set; }
}
