/*
 * Car types for UZ tickets, serialized by data contract with an empty namespace; None is zero and
 * Comfortable, the last, is 6.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.UZ
{
    [DataContract(Name="CarType", Namespace="")]
    public enum CarType
    {
        [EnumMember]
        None,
        [EnumMember]
        First,
        [EnumMember]
        Second,
        [EnumMember]
        Third,
        [EnumMember]
        Reserved,
        [EnumMember]
        NonReserved,
        [EnumMember]
        Comfortable
    }
}
