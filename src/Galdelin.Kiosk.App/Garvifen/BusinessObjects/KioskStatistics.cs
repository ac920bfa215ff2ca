/*
 * Holds two data contracts: a statistic value and count per kiosk statistic type and accounting
 * date, and a kiosk working interval with its state. Members without [DataMember] are local
 * bookkeeping that the contract does not carry.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "KioskStatistics", Namespace = "")]
    public class KioskStatistics
    {
        /// <summary>
        /// Not part of the data contract, like NeedToSend and LastSendDate, so a deserialized
        /// instance holds default values for all three.
        /// </summary>
        public int KioskStatisticID { get; set; }

        [DataMember]
        public int StatisticTypeID { get; set; }

        [DataMember]
        public DateTime AccountingDate { get; set; }

        [DataMember]
        public int? StatisticObjectID { get; set; }

        [DataMember]
        public decimal StatisticValue { get; set; }

        [DataMember]
        public int StatisticCount { get; set; }

        public bool NeedToSend { get; set; }

        public DateTime? LastSendDate { get; set; }
    }

    [DataContract(Name = "KioskWorkingState", Namespace = "")]
    public class KioskWorkingState
    {
        public KioskWorkingState() { }

        public KioskWorkingState(DateTime dateFrom, DateTime dateTo, bool kioskState, int kioskId)
        {
            WorkFrom = dateFrom;
            WorkTo = dateTo;
            State = kioskState;
            KioskId = kioskId;
        }

        [DataMember]
        public int KioskId { get; set; }

        [DataMember]
        public DateTime WorkFrom { get; set; }

        [DataMember]
        public DateTime WorkTo { get; set; }

        [DataMember]
        public bool State { get; set; }

        /// <summary>
        /// Formats the interval length with TimeSpan's general long pattern, e.g. 08:00 to 16:00 on
        /// one day gives 0:08:00:00.0000000; a WorkTo earlier than WorkFrom gives a negative value
        /// with a leading minus.
        /// </summary>
        public string Time => string.Format("{0:G}", WorkTo - WorkFrom);

        public override string ToString() => Time;
    }
}
