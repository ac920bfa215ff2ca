/*
 * Represents a single named parameter value of a payment before it is stored. Identity is the pair
 * of PayId and Name: Equals and GetHashCode use both and ignore Value. CompareTo orders parameters
 * of one payment by name.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Несохраненный платежный параметр
    /// </summary>
    [DataContract(Name = "PaymentParam", Namespace = "")]
    public class PaymentParam : IComparable
    {
        /// <summary>
        /// ID платежа
        /// </summary>
        [DataMember]
        public long PayId { get; set; }

        /// <summary>
        /// Наименование параметра
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PaymentParam()
        {
        } 

        /// <summary>
        /// Конструктор полный
        /// </summary>
        public PaymentParam(long payId, string name, string value)
        {
            PayId = payId;
            Name = name;
            Value = value;
        }
        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a PaymentParam, null included, ends in ArgumentException.
            if(obj is PaymentParam) 
            {
                PaymentParam payParam = obj as PaymentParam;
                // Names within the same payment compare ordinally, so "Amount" sorts before
                // "amount". When the PayIds differ, the order is that of the PayIds.
                if(this.PayId.CompareTo(payParam.PayId) == 0)
                    return String.CompareOrdinal(this.Name, payParam.Name);
                return this.PayId.CompareTo(payParam.PayId);
            }
            throw new System.ArgumentException("Object is not a PaymentParam");
        }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null)
            {
                return false;
            }
            PaymentParam payParam = obj as PaymentParam;
            if (payParam == null)
            {
                return false;
            }
            // Two params with the same PayId and Name but different Value are equal, so a HashSet
            // keeps only the first of them.
            return this.PayId == payParam.PayId && this.Name == payParam.Name;
        }

        public override int GetHashCode()
        {
            // Built from the same two members as Equals, which keeps hash and equality consistent.
            return HashCode.Combine(PayId, Name);
        }
        
    }
}
