/*
 * Describes a payment provider by id, name, description and activation flag. Sorting and equality
 * both go by provider name, and so does the hash code.
 */
using System;

namespace Garvifen.BusinessObjects
{
    [Serializable]
    [System.Runtime.Serialization.DataContract(Name = "Provider", Namespace = "")]
    public class Provider : IComparable
    {
        /// <summary>
        /// Always serialized, even when 0; the other fields are omitted when null or false.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [ObjectLogger(SearchKey = true)]
        private decimal providerId;
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        private string provName;
		[System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
		private string provDescr;
		[System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
		private bool activated;

		public Provider()
		{

		}

		public Provider(decimal providerId, string provName, string provDescr, bool activated)
		{
			this.providerId = providerId;
			this.provName = provName;
			this.provDescr = provDescr;
			this.activated = activated;
		}

		public override string ToString()
		{
			return provName;
		}

		/// <summary>
		/// Compares provName with string.CompareTo. A null provName on this instance throws
		/// NullReferenceException, and a non-Provider argument throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
        {
            if (obj is Provider c)
                return provName.CompareTo(c.ProviderName);

            throw new ArgumentException("Object is not a Provider");
        }

		public override int GetHashCode()
		{
			// Hashes by provider name to match Equals; a null name hashes to 0.
			return provName == null ? 0 : provName.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (!(obj is Provider c)) return false;
			// Two providers with the same name are equal whatever their ids.
			return this.provName == c.ProviderName;
		}

		public decimal ProviderID
        {
            get { return providerId; }
            set { providerId = value; }
        }

        public string ProviderName
        {
            get { return provName; }
            set { provName = value; }
        }

        public string ProviderDescription
        {
            get { return provDescr; }
            set { provDescr = value; }
        }

        public bool Activated
        {
            get { return activated; }
            set { activated = value; }
        }
    }
}
