/*
 * Describes one named payment-template constant with an optional id, a name and a description,
 * serializable by data contract and by binary formatting. The id decides ordering and equality,
 * and the name is what the object prints as.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Serialized under the Name given in the attribute, not the class name, so editing that Name
    /// changes the wire form while renaming the class does not.
    /// </summary>
    [Serializable]
    [DataContract(Name = "PaymentTemlateConst", Namespace = "")]
    public class PaymentTemplateConst
    {
        [DataMember]
        private int? constantId;
        [DataMember]
        private string constantName;
        [DataMember]
        private string constantDesc;
    
        public int? ConstantId
        {
            get => constantId;

            set => constantId = value;
        }

        public string ConstantName
        {
            get => constantName;
            set => constantName = value;
        }
    
        public string ConstantDesc
        {
            get => constantDesc; 
            set => constantDesc = value;
        }

        /// <summary>
        /// Takes a non-null int id; only the parameterless constructor leaves the id null.
        /// </summary>
        public PaymentTemplateConst(int constantId, string constantName, string constantDesc)
        {
            this.ConstantId = constantId;
            this.ConstantName = constantName;
            this.ConstantDesc = constantDesc;
        }

        public PaymentTemplateConst() { }

        public override string ToString() => ConstantName;

        /// <summary>
        /// When this id is set, compares it with the other's id, e.g. 3 against 7 gives a negative
        /// result; the other's null id is boxed as null and int.CompareTo returns 1. A null own id,
        /// a null argument or another type all end in ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is PaymentTemplateConst templateConst)
            {
                if (ConstantId != null)
                    return ConstantId.Value.CompareTo(templateConst.ConstantId);
            }

            throw new ArgumentException("Object is not a PaymentTemplateConst");
        }

        /// <summary>
        /// Compares ids only, so two constants with null ids are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var c = obj as PaymentTemplateConst;

            if (c == null)
                return false;

            return ConstantId == c.ConstantId;
        }

        public override int GetHashCode() => HashCode.Combine(constantId);
    }
}
