/*
 * SMS message record with id, target phone and text; RegDate is always present, while SendingDate,
 * SmsTypeId and FrontOperationId are nullable and may be absent.
 */
namespace Garvifen.BusinessObjects.KioskApi.Data
{
    public class SmsData
    {
        public int SmsId { get; set; }
        public string PhoneNumber { get; set; }
        public string SmsText { get; set; }
        public DateTime? SendingDate { get; set; }
        public DateTime RegDate { get; set; }
        public int? SmsTypeId { get; set; }
        public Guid Guid { get; set; }
        public decimal? FrontOperationId { get; set; }
    }
}
