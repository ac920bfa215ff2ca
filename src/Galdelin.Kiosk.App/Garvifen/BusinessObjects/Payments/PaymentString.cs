/*
 * Carries a payment's id, amounts, sub-provider, change guid and order id for data-contract
 * serialization. It also holds a property dictionary that AccountNum flattens into one key=value;
 * string.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    [DataContract(Name = "PaymentString", Namespace = "")]
    public class PaymentString
    {
        [DataMember]
        public long PayId { get; set; }

        /// <summary>
        /// Payment properties
        /// </summary>
        public Dictionary<string, string> Props { get; set; }

        /// <summary>
        /// Returns Payment properties as one string
        /// </summary>
        public string AccountNum
        {
            get
            {
                // Each pair becomes key=value; with ';' and '=' in values escaped as %3B and %3D.
                // For example, {a: "1;2", b: "x"} gives "a=1%3B2;b=x;". Keys are not escaped, an
                // empty Props gives "", and a null value throws NullReferenceException.
                return Props.Aggregate(string.Empty, (current, de) => current + de.Key +"="+ de.Value.Replace(";","%3B").Replace("=", "%3D") +";");
            }
        }

        /// <summary>
        /// Zero amounts are left out of serialized output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public decimal PayAmount { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public decimal GatewayCommAmount { get; set; }

        [DataMember]
        public string SubProviderId { get; set; }

        [DataMember]
        public string ChangeGuid { get; set; }
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PaymentString()
        {
            Props = new Dictionary<string, string>();
        }

        [DataMember]
        public string OrderId { get; set; }
    }
}
