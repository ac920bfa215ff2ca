/*
 * Holds one name and value shown to the user after a transaction. Equality is by value over Name,
 * Value and IsUid. Priority serves only for ordering and plays no part in equality or hashing.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Вспомогательная информация
    /// отображаемая после выполнения транзакции
    /// </summary>
    [DataContract(Name = "ServiceDisplayRequisite", Namespace = "")]
    public class ServiceDisplayRequisite : IEquatable<ServiceDisplayRequisite>
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }

        /// <summary>
        /// Отображать значение с разделителем разрядости
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsUid { get; set; }

        /// <summary>
        /// Приоритет сортировки
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? Priority { get; set; }

        public bool Equals(ServiceDisplayRequisite other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Strings are compared ordinally and case-sensitively, so two requisites that differ
            // only in Priority are equal.
            return string.Equals(Name, other.Name) 
                && string.Equals(Value, other.Value) 
                && IsUid.Equals(other.IsUid);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Types must match exactly, so an instance of a derived type never equals a base
            // instance here.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ServiceDisplayRequisite) obj);
        }

        public override int GetHashCode()
        {
            // Combines the three equality fields by multiplying by 397 and applying XOR, with
            // overflow wrapping around; a null string counts as 0. String hashes vary between
            // process runs in .NET, so this value must not be stored.
            unchecked
            {
                var hashCode = Name != null
                    ? Name.GetHashCode()
                    : 0;
                hashCode = (hashCode * 397) ^ (Value != null ? Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsUid.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// object.Equals handles nulls first and then calls the override, so two null operands are
        /// equal and a single null is not.
        /// </summary>
        public static bool operator ==(ServiceDisplayRequisite left, ServiceDisplayRequisite right)
            => Equals(left, right);

        public static bool operator !=(ServiceDisplayRequisite left, ServiceDisplayRequisite right)
            => !Equals(left, right);

        /// <summary>
        /// For example, Name "Account", Value "123" and IsUid true give "Account-123 (uid=True)".
        /// </summary>
        public override string ToString() 
            => $"{Name}-{Value} (uid={IsUid})";
    }
}
