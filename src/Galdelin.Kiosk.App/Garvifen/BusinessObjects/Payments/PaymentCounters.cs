/*
 * Carries a value keyed by SystemParamId in four nullable typed slots (number, date, text and
 * boolean) for data-contract serialization with an empty namespace.
 */
using System.Runtime.Serialization;


namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Счетчики платежей
    /// </summary>
    [DataContract(Name = "PaymentCounters", Namespace = "")]
    public class PaymentCounters
    {
        public PaymentCounters()
        {
        }

        /// <summary>
        /// Stores the arguments unchanged. No slot is checked against the others, so several may be
        /// set at once.
        /// </summary>
        public PaymentCounters(decimal? systemParamId, decimal? numberValue, DateTime? dateValue, string varcharValue, bool? boolValue)
        {
            SystemParamId = systemParamId;
            NumberValue = numberValue;
            DateValue = dateValue;
            VarcharValue = varcharValue;
            BoolValue = boolValue;
        }

        [DataMember]
        public decimal? SystemParamId { get; set; }

        [DataMember]
        public decimal? NumberValue { get; set; }

        [DataMember]
        public DateTime? DateValue { get; set; }

        [DataMember]
        public string VarcharValue { get; set; }

        [DataMember]
        public bool? BoolValue { get; set; }
    }
}
