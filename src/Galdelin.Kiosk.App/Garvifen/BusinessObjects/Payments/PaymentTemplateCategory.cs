/*
 * A payment template category with an id, a localized id and a name. Json serialization is opt-in,
 * so only members marked JsonProperty are written, under the short names i, li and n.
 * Data-contract serialization uses the property names. Equality, hashing and ordering all use Id
 * alone.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Шаблон платежа
    /// </summary>
    [DataContract(Name = "PaymentTemplateCategory", Namespace = "")]
    [JsonObject(MemberSerialization.OptIn)]
    public class PaymentTemplateCategory : IComparable
    {
        [DataMember]
        [JsonProperty("i")]
        public int Id { get; set; }

        /// <summary>
        /// LocalizedId plays no part in Equals or CompareTo.
        /// </summary>
        [DataMember]

        [JsonProperty("li")]
        public int LocalizedId { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        [DataMember]
        [JsonProperty("n")]
        public string Name { get; set; }

        public PaymentTemplateCategory()
        {
        }

        public PaymentTemplateCategory(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Categories sort by ascending Id. Any other type, null included, throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is PaymentTemplateCategory)
            {
                PaymentTemplateCategory paymentTemplate = obj as PaymentTemplateCategory;
                return this.Id.CompareTo(paymentTemplate.Id);
            }
            throw new ArgumentException("Object is not a PaymentTemplateCategory");
        }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null)
            {
                return false;
            }
            PaymentTemplateCategory paymentTemplate = obj as PaymentTemplateCategory;
            if (paymentTemplate == null)
            {
                return false;
            }
            // Categories with equal Id are equal even when their names differ.
            return this.Id == paymentTemplate.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
