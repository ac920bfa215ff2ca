/*
 * Seat states serialized as SeatStates; Avail is 0, and the others run from 0x64 (100) to 0x67
 * (103).
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Tickets.Entertainments
{
    [DataContract(Name="SeatStates", Namespace="")]
    public enum SeatStates
    {
        [EnumMember]
        Avail = 0,
        [EnumMember]
        Unavail = 0x64,
        [EnumMember]
        Selected = 0x65,
        [EnumMember]
        Progress = 0x66,
        [EnumMember]
        Mouseover = 0x67
    }
}
