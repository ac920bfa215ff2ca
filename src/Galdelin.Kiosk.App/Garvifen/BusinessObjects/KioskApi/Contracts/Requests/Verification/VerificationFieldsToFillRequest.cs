/*
 * Asks for the fields of a verification page, given an optional verification id and type id;
 * VerificationFields, also used by the validate request, carries the chosen document type id.
 */
using Garvifen.BusinessObjects.GenericPageProperties.Properties;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.Verification;

public class VerificationFieldsToFillRequest
{
    public long? VerificationId { get; set; }

    public int? VerificationTypeId { get; set; }

    public VerificationFields Fields { get; set; }
}

public class VerificationFields
{
    public int? SelectedVerificationDocTypeId { get; set; }
}
