/*
 * Serializable passport record linked to its owner by ClientId; DateOfBirth and IdentificationCode
 * are nullable, so either may be absent.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    [Serializable]
    public class ClientPassport
    {
        public long PassportId { get; set; }
        public string DocumentNo { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string PassportIssued { get; set; }
        public long? IdentificationCode { get; set; }
        public int ClientId { get; set; }
    }
}
