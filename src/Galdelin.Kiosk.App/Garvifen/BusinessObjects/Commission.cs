/*
 * Describes one commission rule for a service: date and time windows, an amount range, rate, fixed
 * sum, minimum and maximum, rounding flags and grain, and the payment method it applies to.
 * Identity is CommissionID alone. Equals, GetHashCode and CompareTo all use it, so two rules with
 * the same id but different terms are equal and sort together. The payment method is held three
 * ways: a numeric id, an enum and a resolved int. The PaymentMethod getter chooses among them in a
 * fixed order and remembers its answer.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Galdelin.Kiosk.Data.Enums;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Represents a commissions for services. 
    /// </summary>
    [Serializable]
    [DataContract(Name = "Commission", Namespace = "")]
    public class Commission : IComparable
    {
        /// <summary>
        /// Data contracts write the private fields under their field names. XmlSerializer sees only
        /// the public properties, so the two forms use different element names.
        /// </summary>
        [DataMember]
        private decimal commId;

        [DataMember]
        private int serviceId;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? dateFrom;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? dateTo;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? timeFrom;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? timeTo;

        [DataMember(EmitDefaultValue = false)]
        private decimal? amountFrom;

        [DataMember(EmitDefaultValue = false)]
        private decimal? amountTo;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commRate;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commSum;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commMin;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commMax;

        [DataMember(EmitDefaultValue = false)]
        private bool? roundLeft;

        [DataMember(EmitDefaultValue = false)]
        private bool? roundRight;

        [DataMember(EmitDefaultValue = false)]
        private decimal? roundGrain;

        /// <summary>
        /// Written as PayMethodId and omitted when null. The PaymentMethod getter prefers this
        /// value over the enum.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PayMethodId")]
        [XmlElement("PayMethodId")]
        private int? _payMethodId;

        /// <summary>
        /// In data contracts this enum travels as PaymentMethod. XmlSerializer writes it as
        /// PaymentMethodName and uses PaymentMethod for the int property below. EmitDefaultValue =
        /// false drops it when it holds the enum's zero value.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PaymentMethod")]
        [XmlElement("PaymentMethodName")]
        public PaymentMethod PaymentMethodEnum { get; set; }

        /// <summary>
        /// Holds the resolved method. It is not a data member, so after deserialization it starts
        /// null and is recomputed on first read.
        /// </summary>
        private int? _paymentMethod;

        [XmlElement("PaymentMethod")]
        public int PaymentMethod
        {
            get
            {
                // Resolution order is a stored value first, then _payMethodId, then the id GetId
                // gives for the enum. Example: with PayMethodId 3 and any enum value, the first
                // read returns 3 and caches it. Later changes to PayMethodId or the enum no longer
                // affect this property.
                if (_paymentMethod.HasValue)
                    return _paymentMethod.Value;
                if (_payMethodId.HasValue)
                {
                    _paymentMethod = _payMethodId;
                    return _paymentMethod.Value;
                }
                _paymentMethod = PaymentMethodEnum.GetId();
                return _paymentMethod.Value;
            }
            // Assigning overrides both sources but leaves PayMethodId and the enum unchanged, so
            // they can differ from this value.
            set { _paymentMethod = value; }
        }

        public Commission() { }

        /// <summary>
        /// Leaves dates, times and the payment method unset. PaymentMethod then resolves from the
        /// enum's default value.
        /// </summary>
        public Commission(decimal commId, int serviceId, decimal? amountFrom, decimal? amountTo, decimal? commRate, decimal? commSum, decimal? commMin, decimal? commMax, bool? roundLeft, bool? roundRight, decimal? roundGrain)
        {
            this.commId = commId;
            this.serviceId = serviceId;
            this.amountFrom = amountFrom;
            this.amountTo = amountTo;
            this.commRate = commRate;
            this.commSum = commSum;
            this.commMin = commMin;
            this.commMax = commMax;
            this.roundLeft = roundLeft;
            this.roundRight = roundRight;
            this.roundGrain = roundGrain;
        }

        public int CompareTo(object obj)
        {
            // Orders by commission id only; for example, rule 5 against rule 12 gives a negative
            // result. A null or non-Commission argument throws ArgumentException.
            if (obj is Commission)
            {
                Commission c = obj as Commission;
                return commId.CompareTo(c.CommissionID);
            }
            throw new ArgumentException("Object is not a Commission");
        }

        public override int GetHashCode()
        {
            // Matches Equals, so hashed collections treat rules with the same id as one.
            // CommissionID must not change while a rule sits in such a collection.
            return commId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            Commission c = obj as Commission;
            if (c == null)
                return false;
            return commId == c.CommissionID;
        }

        public decimal CommissionID
        {
            get { return commId; }
            set { commId = value; }
        }

        public int ServiceID
        {
            get { return serviceId; }
            set { serviceId = value; }
        }

        public DateTime? DateFrom
        {
            get { return dateFrom; }
            set { dateFrom = value; }
        }

        public DateTime? DateTo
        {
            get { return dateTo; }
            set { dateTo = value; }
        }

        public DateTime? TimeFrom
        {
            get { return timeFrom; }
            set { timeFrom = value; }
        }

        public DateTime? TimeTo
        {
            get { return timeTo; }
            set { timeTo = value; }
        }

        public decimal? AmountFrom
        {
            get { return amountFrom; }
            set { amountFrom = value; }
        }

        public decimal? AmountTo
        {
            get { return amountTo; }
            set { amountTo = value; }
        }

        public decimal? CommissionRate
        {
            get { return commRate; }
            set { commRate = value; }
        }

        public decimal? CommissionSum
        {
            get { return commSum; }
            set { commSum = value; }
        }

        public decimal? CommissionMin
        {
            get { return commMin; }
            set { commMin = value; }
        }

        public decimal? CommissionMax
        {
            get { return commMax; }
            set { commMax = value; }
        }

        public bool? RoundLeft
        {
            get { return roundLeft; }
            set { roundLeft = value; }
        }

        public bool? RoundRight
        {
            get { return roundRight; }
            set { roundRight = value; }
        }

        public decimal? RoundGrain
        {
            get { return roundGrain; }
            set { roundGrain = value; }
        }

        public int PayMethodId
        {
            get
            {
                // Reads 0 when no id was set. Setting it is ignored by PaymentMethod once that has
                // been resolved or assigned.
                if (!_payMethodId.HasValue) return 0;
                return _payMethodId.Value;
            }
            set
            {
                _payMethodId = value;
            }
        }

        public override string ToString()
        {
            // Null values print as empty text. For example, id 7, method 2, minimum 1, maximum 50
            // and no amount range give "7:2 1 - 50, -".
            return $"{CommissionID}:{PayMethodId} {CommissionMin} - {CommissionMax}, {AmountFrom}-{AmountTo}";
        }
    }
}
