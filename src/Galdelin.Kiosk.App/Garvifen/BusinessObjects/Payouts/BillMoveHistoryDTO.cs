/*
 * Wraps a list of banknote movement records as one serializable message; the list member is
 * written even when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payouts
{
    [DataContract(Name = "BillMoveHistoryDTO", Namespace = "")]
    public class BillMoveHistoryDTO
    {
        [DataMember]
        public List<BillMoveHistory> BillMoveHistory { get; set; }
    }
}
