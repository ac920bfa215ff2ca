/*
 * Represents one currency as a numeric id with a full and a short name, serializable both by data
 * contract and by the binary [Serializable] path. The id alone decides ordering and equality, and
 * the short name is what the object prints as. Null names are left out of data-contract output
 * because of EmitDefaultValue = false, and readers get null back.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "Currency", Namespace = "")]
    [Serializable]
    public class Currency : IComparable
    {
        /// <summary>
        /// The identifying value: CompareTo and Equals read only this field, and the ObjectLogger
        /// attribute marks it with SearchKey set.
        /// </summary>
        [DataMember, ObjectLogger(SearchKey=true)]
        private int currencyId;
        [DataMember(EmitDefaultValue = false)]
        private string currencyName;
        [DataMember(EmitDefaultValue = false)]
        private string currencyShortName;

        public Currency() { }

        public Currency(int currencyId, string currencyName, string currencyShortName)
        {
            this.currencyId = currencyId;
            this.currencyName = currencyName;
            this.currencyShortName = currencyShortName;
        }

        public override string ToString() => currencyShortName;

        /// <summary>
        /// Orders by id, e.g. ids 2 and 5 give a negative result; a null or non-Currency argument
        /// fails the pattern test and throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Currency c)
                return currencyId.CompareTo(c.CurrencyID);

            throw new ArgumentException("Object is not a Currency");
        }

        public override int GetHashCode() => currencyId.GetHashCode();

        /// <summary>
        /// Two currencies with the same id are equal even when their names differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var c = obj as Currency;

            if (c == null)
                return false;

            return currencyId == c.currencyId;
        }

        public int CurrencyID
        {
            get => currencyId;
            set => currencyId = value;
        }

        public string CurrencyName
        {
            get => currencyName;
            set => currencyName = value;
        }

        public string CurrencyShortName
        {
            get => currencyShortName;
            set => currencyShortName = value;
        }
    }
}
