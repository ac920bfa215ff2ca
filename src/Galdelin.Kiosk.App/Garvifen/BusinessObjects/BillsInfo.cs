/*
 * Records a count of bills of one denomination and bill type, with optional currency,
 * failed-attempt count, fake flag and a payout flag. Serialization goes through the private fields
 * marked [DataMember]. Each public property just reads or writes its field, so the serialized
 * element names are the field names, not the property names. Renaming a field changes the wire
 * form.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Represents a extended bills information.
    /// </summary>
    [DataContract(Name = "BillsInfo", Namespace = "")]
    public class BillsInfo
    {
        [DataMember] private decimal denomination;
        /// <summary>
        /// Members marked EmitDefaultValue = false are omitted at their default: null for
        /// unsuccessfulTries, currency and fake, 0 for billTypeId, false for isInPayout. A reader
        /// then gets those same defaults back.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] private int? unsuccessfulTries;
        [DataMember] private int billsCount;
        [DataMember(EmitDefaultValue = false)] private Currency currency;
        [DataMember(EmitDefaultValue = false)] private bool? fake;
        [DataMember(EmitDefaultValue = false)] private int billTypeId;
        [DataMember(EmitDefaultValue = false)] 
        private bool isInPayout;

        public BillsInfo()
        { }

        /// <summary>
        /// Sets only denomination, count and type. Currency, tries, the fake flag and the payout
        /// flag keep their defaults.
        /// </summary>
        public BillsInfo(decimal denomination, int billsCount, int billTypeId)
        {
            this.denomination = denomination;
            this.billsCount = billsCount;
            this.billTypeId = billTypeId;
        }

        public decimal Denomination
        {
            get { return denomination; }
            set { denomination = value; }
        }

        public int BillsCount
        {
            get { return billsCount; }
            set { billsCount = value; }
        }

        public Currency Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        public int? UnsuccessfulTries
        {
            get { return unsuccessfulTries; }
            set { unsuccessfulTries = value; }
        }

        public bool? Fake
        {
            get { return fake; }
            set { fake = value; }
        }

        public int BillTypeId
        {
            get { return billTypeId; }
            set { billTypeId = value; }
        }

        public bool IsInPayout
        {
            get { return isInPayout; }
            set { isInPayout = value;}
        }
    }
}
