/*
 * Describes one payment-detail entry: a key, optional numeric and localized ids, an optional
 * priority and a nullable flag for showing it only in full details, with null meaning unset.
 */
namespace Garvifen.BusinessObjects
{
    public class PaymentDetailsDictionaryInfo
    {
        public string Key { get; set; }

        public int? Uid { get; set; }

        public string LocalizedUid { get; set; }

        public int? Priority { get; set; }

        public bool? ShowOnlyOnFullDetails { get; set; }
    }
}
