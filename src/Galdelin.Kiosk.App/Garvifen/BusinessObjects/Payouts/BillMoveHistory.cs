/*
 * Records one banknote movement for a cassette: denomination, count, move type and update time,
 * with an optional partial encashment id.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payouts
{
    [DataContract(Name = "BillMoveHistory", Namespace = "")]
    public class BillMoveHistory
    {
        /// <summary>
        /// With EmitDefaultValue false, zero ids and counts and a null encashment id are left out
        /// of the serialized data and read back as defaults.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long PayoutBillsMoveHistoryId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long CassId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public decimal Denomination { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Count { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? LastPartialEncashmentId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int MoveTypeId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime UpdatedAt { get; set; }
    }
}
