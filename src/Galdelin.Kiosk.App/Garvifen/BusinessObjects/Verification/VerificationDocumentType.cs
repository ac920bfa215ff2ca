/*
 * Names one document type with two integer ids; ToString joins the name, UID and id into one
 * readable line.
 */
namespace Garvifen.BusinessObjects.Verification
{
    public class VerificationDocumentType
    {
        public int DocumentTypeId { get; set; }
        public string DocumentTypeName { get; set; }
        public int DocumentTypeUID { get; set; }

        public override string ToString()
        {
            return $"Name={this.DocumentTypeName} UID={this.DocumentTypeUID}, DocumentTypeId = {this.DocumentTypeId}";
        }
    }
}
