/*
 * The server's rule for one banknote denomination: whether the validator may accept it and
 * whether accepted notes are kept for payout.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Bills
{
    [DataContract(Name = "BillAcceptInfo", Namespace = "")]
    public class BillAcceptInfo
    {
        [DataMember]
        public decimal Denomination { get; set; }

        [DataMember]
        public bool Allowed { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? SaveInPayout { get; set; }
    }
}
