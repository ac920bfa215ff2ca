/*
 * Describes a money cassette: id, install and removal times, capacity and who removed it, plus
 * accepted and payout bill lists, a refill attempt, bill move history and sum totals. The core
 * values live in private [DataMember] fields behind wrapper properties and are serialized under
 * the field names. The lists and refill are auto-properties serialized under their property names.
 * Through Id, the cassette id also serves as its IIdentifier<long> key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Garvifen.BusinessObjects.Payouts;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Represents a money cassette.
    /// </summary>
    [DataContract(Name = "Cassette", Namespace = "")]
    public class Cassette : IIdentifier<long>
    {
        [DataMember]
        private long cassId;

        [DataMember]
        private DateTime timeInstalled;

        /// <summary>
        /// A null removal time or remover is omitted from the output and reads back as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? timeRemoved;

        [DataMember]
        private int capacity;

        [DataMember(EmitDefaultValue = false)]
        private int? removedBy;

        /// <summary>
        /// Lists stay null unless assigned, so callers must create them before adding bills.
        /// </summary>
        [DataMember]
        public List<BillsInfo> BillsInfos { get; set; }

        [DataMember]
        public List<BillsInfo> PayoutBillsInfos { get; set; }

        [DataMember]
        public CassetteRefill CassetteRefill { get; set; }

        [DataMember]
        public bool? IsPartialEncashment { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ExternalId { get; set; }

        [DataMember]
        public List<BillMoveHistory> BillMoveHistory { get; set; }

        /// <summary>
        /// Serialized through this field and dropped when null; PayoutBillsSum reads and writes it
        /// directly.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private decimal? payoutBillsSum;

        public Cassette() { }

        /// <summary>
        /// Sets only the five core fields. The lists, refill, ExternalId and sums are left unset.
        /// </summary>
        public Cassette(long cassId, DateTime timeInstalled, DateTime? timeRemoved, int capacity, int? removedBy)
        {
            this.cassId = cassId;
            this.timeInstalled = timeInstalled;
            this.timeRemoved = timeRemoved;
            this.capacity = capacity;
            this.removedBy = removedBy;
        }

        public override string ToString()
        {
            // Returns just the id, for example 42 for cassette 42.
            return cassId.ToString();
        }

        public long CassetteID
        {
            get { return cassId; }
            set { cassId = value; }
        }

        public DateTime TimeInstalled
        {
            get { return timeInstalled; }
            set { timeInstalled = value; }
        }

        public DateTime? TimeRemoved
        {
            get { return timeRemoved; }
            set { timeRemoved = value; }
        }

        public int Capacity
        {
            get { return capacity; }
            set { capacity = value; }
        }

        public int? RemovedBy
        {
            get { return removedBy; }
            set { removedBy = value; }
        }

        /// <summary>
        /// Has no [DataMember], so it is not serialized and reads as null after deserialization.
        /// </summary>
        public decimal? Amount { get; set; }

        public decimal? PayoutBillsSum
        {
            get { return payoutBillsSum; }
            set { payoutBillsSum = value; }
        }

        public long Id
        {
            // Always equals CassetteID; it is read-only, so changing the key goes through
            // CassetteID.
            get { return CassetteID; }
        }
    }
}
