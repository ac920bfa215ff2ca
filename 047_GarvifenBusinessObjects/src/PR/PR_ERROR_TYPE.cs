/*
 * Bit flags for terminal fault kinds, serialized by data contract as PR_ERROR_TYPE with an empty
 * namespace. Each member has its own power of two, so faults can be combined with a bitwise or.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.PR
{
    [Flags]
    [DataContract(Name="PR_ERROR_TYPE", Namespace="")]
    public enum PR_ERROR_TYPE
    {
        /// <summary>
        /// Zero has no bits set, so a value equals PR_ERROR_OK only when no fault is flagged; 1 | 8
        /// = 9 means a printer fault plus a connection fault.
        /// </summary>
        [EnumMember]
        PR_ERROR_OK = 0,
        [EnumMember]
        PR_ERROR_PRINTER = 1,
        [EnumMember]
        PR_ERROR_PAYMENT_RECEIVER = 2,
        [EnumMember]
        PR_ERROR_SOFTWARE = 4,
        [EnumMember]
        PR_ERROR_CONNECTION = 8,
        [EnumMember]
        PR_ERROR_COMMUNICATION = 16,
        [EnumMember]
        PR_ERROR_PAYMENTS = 32,
        [EnumMember]
        PR_ERROR_FREE_SPACE = 64,
        [EnumMember]
        PR_ERROR_DataBase = 128,
        [EnumMember]
        PR_ERROR_Security = 256,
        [EnumMember]
        PR_ERROR_CassetteFull = 512,
        [EnumMember]
        PR_ERROR_FloatingEncashCass = 1024
    }
}
