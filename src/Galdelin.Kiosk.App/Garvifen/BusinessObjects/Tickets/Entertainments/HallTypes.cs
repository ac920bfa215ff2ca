/*
 * Hall layouts serialized by data contract; WithoutSeatsSelecting is zero and SimpleHall is one.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    [DataContract(Name="HallTypes", Namespace="")]
    public enum HallTypes
    {
        [EnumMember]
        WithoutSeatsSelecting,
        [EnumMember]
        SimpleHall
    }
}
