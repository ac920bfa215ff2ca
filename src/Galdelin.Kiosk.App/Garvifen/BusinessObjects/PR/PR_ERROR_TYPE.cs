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
        PR_ERROR_FloatingEncashCass = 1024,

        // Added for the names the callers use that stand for no existing member.
        [EnumMember]
        PR_ERROR_LIMIT = 2048,
        [EnumMember]
        PR_ERROR_PAYOUT_IN_PROGRESS = 4096,
        [EnumMember]
        CYCLE_NOT_PERFORMED = 8192,
        [EnumMember]
        PR_ERR_IDLE_TIMEOUT = 16384,

        // Other names the callers use for the members above.
        NONE = PR_ERROR_OK,
        PR_ERROR_NO_ERROR = PR_ERROR_OK,
        PRINTER_ERROR = PR_ERROR_PRINTER,
        CASH_VALIDATOR_ERROR = PR_ERROR_PAYMENT_RECEIVER,
        PR_ERROR_VALIDATOR = PR_ERROR_PAYMENT_RECEIVER,
        PR_ERR_DEVICE = PR_ERROR_PAYMENT_RECEIVER,
        APPLICATION_ERROR = PR_ERROR_SOFTWARE,
        CONNECTION_ERROR = PR_ERROR_CONNECTION,
        PR_ERROR_NETWORK = PR_ERROR_CONNECTION,
        COMMUNICATION_ERROR = PR_ERROR_COMMUNICATION,
        PR_ERROR_SERVER = PR_ERROR_COMMUNICATION,
        PR_ERR_COMUNICATION = PR_ERROR_COMMUNICATION,
        PAYMENT_MODULE_ERROR = PR_ERROR_PAYMENTS,
        LOW_FREE_SPACE = PR_ERROR_FREE_SPACE,
        PR_ERROR_LACK_DISKSPACE = PR_ERROR_FREE_SPACE,
        DATABASE_ERROR = PR_ERROR_DataBase,
        PR_ERROR_DATABASE = PR_ERROR_DataBase,
        PR_ERROR_SQL = PR_ERROR_DataBase,
        SECURITY_ERROR = PR_ERROR_Security,
        COMMON_CASSET_IS_FULL = PR_ERROR_CassetteFull,
        CASETTE_FULL = PR_ERROR_CassetteFull,
        ENCASHMENT_CASSET = PR_ERROR_FloatingEncashCass
    }
}
