/*
 * Describes one verification method: its type id, optional multimedia id, header and popup text
 * ids, whether it may be used after validation, its name and the document types it offers.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Verification
{
    public class VerificationMethod
    {
        public int VerificationTypeId { get; set; }
        public int? MultimediaId { get; set; }
        public int TextHeader { get; set; }
        public bool AllowAfterValidation { get; set; }
        public string VerificationMethodName { get; set; }
        public int? VerificationDocumentTypesHeaderPopup { get; set; }
        public IEnumerable<VerificationDocumentType> AvaliableVerificationDocumentTypes { get; set; }
    }
}
