/*
 * Describes bills of one denomination, currency and type tied to a payout and a cassette, keyed by
 * BillId. Every property is always serialized.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "PayoutBillInfo", Namespace = "")]
    public class PayoutBillInfo
    {
        [DataMember]
        public long BillId { get; set; }

        [DataMember]
        public long PayoutID { get; set; }

        [DataMember]
        public long CassId { get; set; }

        [DataMember]
        public decimal Denomination { get; set; }

        [DataMember]
        public int BillsCount { get; set; }

        [DataMember]
        public Currency Currency { get; set; }

        [DataMember]
        public int BillTypeId { get; set; }
    }
}
