/*
 * Records one modem traffic statistic, a value and a count, per calling method name for
 * data-contract exchange. The method name is its identity for ordering, equality and printing.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "ModemTrafficInfo", Namespace = "")]
    public class ModemTrafficInfo
    {
        public ModemTrafficInfo()
        {
        }

        [DataMember]
        public string StatisticCallingMethodName { get; set; }

        [DataMember]
        public decimal StatisticValue { get; set; }

        [DataMember]
        public int StatisticCount { get; set; }

        /// <summary>
        /// Uses the culture-aware string comparison of the names; a null name on this instance
        /// throws NullReferenceException, and a non-ModemTrafficInfo argument throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ModemTrafficInfo objModemTrafficInfo)
            {
                return this.StatisticCallingMethodName.CompareTo(objModemTrafficInfo.StatisticCallingMethodName);
            }

            throw new ArgumentException("Object is not a ModemTrafficInfo");
        }

        public override string ToString() => this.StatisticCallingMethodName;

        public override int GetHashCode()
        {
            return this.StatisticCallingMethodName?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Compares names with ordinal string equality; a null argument or a null own name throws
        /// NullReferenceException.
        /// </summary>
        public bool Equals(ModemTrafficInfo other)
        {
            return this.StatisticCallingMethodName.Equals(other.StatisticCallingMethodName);
        }

        /// <summary>
        /// A null argument returns false through the base comparison, but an object of another type
        /// throws InvalidCastException instead of returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return base.Equals(obj);
            }

            if (!(obj is ModemTrafficInfo))
            {
                throw new InvalidCastException("The 'obj' argument is not a ModemTrafficInfo object.");
            }
            else
            {
                return this.Equals(obj as ModemTrafficInfo);
            }
        }
    }
}
