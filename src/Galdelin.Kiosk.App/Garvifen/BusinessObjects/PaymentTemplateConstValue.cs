/*
 * Holds one dated value of a payment template constant: the constant's id, a decimal value, an
 * optional from/to date pair and a description. The type is marked both [Serializable] and as a
 * data contract. Every private field carries DataMember, so the contract serializer writes the
 * field names, such as valueId and constValue, rather than the property names. The properties are
 * plain pass-throughs with no checks.
 */
using System;

namespace Garvifen.BusinessObjects
{
    [Serializable]
    [System.Runtime.Serialization.DataContract(Name = "PaymentTemplateConstValue", Namespace = "")]
    public class PaymentTemplateConstValue
    {
        [System.Runtime.Serialization.DataMember]
        private int? valueId;
        [System.Runtime.Serialization.DataMember]
        private int? paymentTemplateConst;
        [System.Runtime.Serialization.DataMember]
        private decimal constValue;
        /// <summary>
        /// Both dates are optional and stored as given; nothing here checks that dateFrom precedes
        /// dateTo.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private DateTime? dateFrom;
        [System.Runtime.Serialization.DataMember]
        private DateTime? dateTo;
        [System.Runtime.Serialization.DataMember]
        private string paymentTemplateConstDesc;

        public string PaymentTemplateConstDesc
        {
            get { return paymentTemplateConstDesc; }
            set { paymentTemplateConstDesc = value; }
        }
        public int? ValueId
        {
            get { return valueId; }
            set { valueId = value; }
        }

        public int? PaymentTemplateConst
        {
            get { return paymentTemplateConst; }
            set { paymentTemplateConst = value; }
        }

        public decimal ConstValue
        {
            get { return constValue; }
            set { constValue = value; }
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

        /// <summary>
        /// Takes non-nullable ids and stores them in nullable properties, so objects built here
        /// always have both ids set; only the parameterless constructor leaves them null.
        /// </summary>
        public PaymentTemplateConstValue(int valueId,
            int paymentTemplateConst,
            decimal constValue,
            DateTime? dateFrom,
            DateTime? dateTo,
            string paymentTemplateConstDesc)
        {
            ValueId = valueId;
            PaymentTemplateConst = paymentTemplateConst;
            ConstValue = constValue;
            DateFrom = dateFrom;
            DateTo = dateTo;
            PaymentTemplateConstDesc = paymentTemplateConstDesc;
        }
        public PaymentTemplateConstValue()
        {
        }
    }
}
