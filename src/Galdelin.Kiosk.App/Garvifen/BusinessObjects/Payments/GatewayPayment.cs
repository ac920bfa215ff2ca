/*
 * Carries a payment as handed to a payment gateway: the ids of the payment, service, gateway,
 * kiosk and gateway library, plus amounts, limits, status and timing. PayId alone serves as
 * identity for ToString, CompareTo, Equals and GetHashCode. The payment parameters travel as one
 * AccountNum string of key=value pairs, and Props parses that string afresh on every read.
 */
using Galdelin.Kiosk.Data.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    public class GatewayPayment
    {
        /// <summary>
        /// ИД платежа
        /// </summary>
        [DataMember]
        public long PayId { get; set; }

        /// <summary>
        /// Ид-услуги.
        /// </summary>
        [DataMember]
        public int ServiceId { get; set; }

        /// <summary>
        /// Ид-Шлюза.
        /// </summary>
        [DataMember]
        public int GatewayId { get; set; }

        /// <summary>
        /// Ид-киоска.
        /// </summary>
        [DataMember]
        public int KioskId { get; set; }

        /// <summary>
        /// Параметры платежа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string? AccountNum { get; set; }

        /// <summary>
        /// Наличная сумма.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal CashAmount { get; set; }

        /// <summary>
        /// Сумма платежа.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal PayAmount { get; set; }

        /// <summary>
        /// Комиссия.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal ClientCommAmount { get; set; }

        /// <summary>
        /// Комиссия дилера.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal DealerCommAmount { get; set; }

        /// <summary>
        /// Минимальная сумма для этой услуги или шлюза.        
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal? PayMin { get; set; }

        /// <summary>
        /// Максимальная сумма для этой услуги или шлюза.        
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal? PayMax { get; set; }

        /// <summary>
        /// Код статуса платежа.
        /// </summary>
        [DataMember]
        public int StatusCode { get; set; }

        /// <summary>
        /// время открытия платежа в UTC
        /// </summary>
        [DataMember]
        public DateTime? OpenTimeUtc { get; set; }

        /// <summary>
        /// начало провоедения платежа (после купюрника)
        /// </summary>
        [DataMember]
        public DateTime? ProcessingStart { get; set; }

        [DataMember]
        public string KioskIdAdd { get; set; }

        [DataMember]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember]
        public int? NcpId { get; set; }

        [DataMember]
        public decimal DealerId { get; set; }

        [DataMember]
        public bool PersonalAccountUpdated { get; set; }

        [DataMember]
        public long GatewayDllId { get; set; }

        public override string ToString()
        {
            // Invariant culture keeps the id text independent of the current culture.
            return this.PayId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Orders by PayId; any argument that is not a GatewayPayment, null included, throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is GatewayPayment)
            {
                GatewayPayment other = obj as GatewayPayment;
                return this.PayId.CompareTo(other.PayId);
            }
            else
                throw new ArgumentException("Object is not a Payment");
        }

        public override int GetHashCode()
        {
            // Only the low 32 bits of PayId are kept, so distinct ids can share a hash while
            // Equals still separates them.
            return (int)this.PayId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            GatewayPayment item = obj as GatewayPayment;
            if (item == null)
                return false;

            return this.PayId == item.PayId;
        }

        /// <summary>
        /// A new dictionary is built from AccountNum on each access, so edits to it do not change
        /// AccountNum. A null or empty AccountNum gives an empty dictionary.
        /// </summary>
        public Dictionary<string, string> Props { get {return StringToDictionary(this.AccountNum);} }

        private Dictionary<string, string> StringToDictionary(string str)
        {
            var dictionary = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(str))
            {
                // Pieces are split on ';' and then on '=' before any unescaping, so encoded
                // separators inside values do not break the split. Example:
                // "acc=123;name=a%3Db;;x" gives acc=123 and name=a=b; the empty piece and "x",
                // which has no '=', are dropped.
                string[] strParts = str.Split(new[] { ';' });
                foreach (var strPart in strParts)
                {
                    if (string.IsNullOrEmpty(strPart))
                        continue;

                    string[] prop = strPart.Split(new[] { '=' });
                    // A piece with more than one '=' splits into three or more parts and is
                    // skipped whole. A repeated key keeps its last value, and only values, not
                    // keys, have "%3B", "%3D" and "%24" replaced.
                    if (prop.Length == 2)
                    {
                        dictionary[prop[0]] = prop[1].Replace("%3B", ";")
                                                    .Replace("%3D", "=")
                                                    .Replace("%24", "&");
                    }
                }
            }

            return dictionary;
        }
    }
}
