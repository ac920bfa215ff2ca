/*
 * Describes one cash payout for a service: requested and dispensed amounts, status, open, close
 * and response times, the cassette and the banknotes paid out. All public data is serialized
 * through DataContract attributes. Identity rests on PayoutId alone, which drives Id, ToString,
 * ordering, equality and hashing. Two instances with the same id are therefore interchangeable in
 * sets and sorted lists, whatever their other fields hold.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payouts
{

    /// <summary>
    /// Описание выдачи.
    /// </summary>
    [DataContract(Name = "Payout", Namespace = "")]
    public class Payout : IComparable, IIdentifier<long>
    {

        #region Constructors
        public Payout()
        {
        }

        /// <summary>
        /// Fills only the core values: DispensedAmount stays 0, and TimeSent, Cassette and
        /// PayoutBills stay null until they are set separately.
        /// </summary>
        public Payout(long payoutId, int serv_id, int statusCodeId, decimal payoutAmount, string properties, int ncpId, DateTime? timeClosed, DateTime timeOpened)
        {
            PayoutId = payoutId;
            ServiceId = serv_id;
            StatusCodeId = statusCodeId;
            PayoutAmount = payoutAmount;
            Properties = properties;
            NcpId = ncpId;
            TimeClosed = timeClosed;
            TimeOpened = timeOpened;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Satisfies IIdentifier by exposing PayoutId; it has no DataMember, so it is not
        /// serialized on its own.
        /// </summary>
        public long Id => PayoutId;

        /// <summary>
        /// Код выдачи.
        /// </summary>
        [DataMember]
        public long PayoutId { get; set; }

        /// <summary>
        /// Ид услуги.
        /// </summary>
        [DataMember]
        public int ServiceId { get; set; }

        /// <summary>
        /// Код статуса выдачи.
        /// </summary>
        [DataMember]
        public int StatusCodeId { get; set; }

        /// <summary>
        /// Запрошенная сумма к выдаче.
        /// </summary>
        [DataMember]
        public decimal PayoutAmount { get; set; }

        /// <summary>
        /// Выданная сумма
        /// </summary>
        [DataMember]
        public decimal DispensedAmount { get; set; }

        /// <summary>
        /// Параметры.
        /// </summary>
        [DataMember]
        public string Properties { get; set; }

        /// <summary>
        /// Ид ПО
        /// </summary>
        [DataMember]
        public int NcpId { get; set; }

        /// <summary>
        /// Время открытия выдачи.
        /// </summary>
        [DataMember]
        public DateTime TimeOpened { get; set; }

        /// <summary>
        /// Время закрытия выдачи.
        /// </summary>
        [DataMember]
        public DateTime? TimeClosed { get; set; }

        /// <summary>
        /// Время ответа от ПО
        /// </summary>
        [DataMember]
        public DateTime? TimeSent { get; set; }

        [DataMember]
        public Cassette Cassette { get; set; }

        /// <summary>
        /// Информация о выдаваемых купюрах
        /// </summary>
        [DataMember]
        public List<PayoutBillInfo> PayoutBills { get; set; }
        #endregion

        public override string ToString()
        {
            return this.PayoutId.ToString();
        }

        #region IComparable Members

        /// <summary>
        /// Orders by PayoutId; a null or non-Payout argument throws ArgumentException instead of
        /// sorting first.
        /// </summary>
        public int CompareTo(object obj)
        {
            Payout other = obj as Payout;
            if (other != null)
                return this.PayoutId.CompareTo(other.PayoutId);
            else
                throw new ArgumentException("Object is not a Payout");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Payout item = obj as Payout;
            if (item == null)
                return false;

            return this.PayoutId == item.PayoutId;
        }

        public override int GetHashCode()
        {
            // The cast keeps the low 32 bits of the id in the default unchecked context, so ids 1
            // and 4294967297 share a hash while Equals still tells them apart.
            return (int)this.PayoutId;
        }

        #endregion
        
    }
}
