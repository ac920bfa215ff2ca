/*
 * Bit flags for device faults that combine bitwise; for example, 6 means a POS fault plus a coin
 * acceptor fault.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.PR
{
    [Flags]
    [DataContract(Name="PR_ERROR_TYPE", Namespace="")]
    public enum PR_DEVICE_ERROR_TYPE
    {
        PR_ERROR_ALL = 1,
        [EnumMember]
        PR_ERROR_OK = 0,
        [EnumMember]
        PR_ERROR_VALIDATOR = 1,
        [EnumMember]
        PR_ERROR_POS = 2,
        [EnumMember]
        PR_ERROR_COIN_ACCEPTOR = 4,

        // Other names the callers use for the members above.
        PR_DEVICE_ERROR_ALL = PR_ERROR_ALL,
        PR_DEVICE_ERROR_TYPE_POS = PR_ERROR_POS
    }
}
