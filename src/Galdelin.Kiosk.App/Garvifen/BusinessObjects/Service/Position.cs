/*
 * Placement flags that combine bitwise; for example, FirstOnMain | FirstInGroup is 4 + 8 = 12.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    [DataContract(Name="Position", Namespace="")]
    [Serializable]
    [Flags]
    public enum Position
    {
        /// <summary>
        /// None is zero, so HasFlag(None) is true for every value.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        Hidden = 1,
        [EnumMember]
        HidenFromMain = 2,
        [EnumMember]
        FirstOnMain = 4,
        [EnumMember]
        FirstInGroup = 8,
        [EnumMember]
        LastInGroup = 16
    }
}
