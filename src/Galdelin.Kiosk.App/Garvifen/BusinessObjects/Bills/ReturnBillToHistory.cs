/*
 * Data-contract record of one returned bill: its id, optional denomination, return time, CassId,
 * optional PayId and optional time sent.
 */
namespace Garvifen.BusinessObjects.Bills
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// EmitDefaultValue = false on every member leaves out zero, null and default DateTime values,
    /// so a BillReturnId or CassId of 0 is written as absent and reads back as 0.
    /// </summary>
    [DataContract(Name = "ReturnBillToHistory", Namespace = "")]
    public class ReturnBillToHistory
    {
        [DataMember(EmitDefaultValue = false)]
        public long BillReturnId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public decimal? Denomination { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime ReturnedAt { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long CassId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public long? PayId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime? TimeSent { get; set; }
    }
}
