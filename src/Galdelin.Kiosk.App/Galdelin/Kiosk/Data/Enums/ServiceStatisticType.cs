/*
 * Powers of two from 1 to 128 (and Service at 0), but without [Flags], so ToString on a sum such
 * as 130 prints the number.
 */
namespace Galdelin.Kiosk.Data.Enums;

public enum ServiceStatisticType
{
    FromMainMenu = 1,
    FromSearch = 2,
    FromTopButton = 4,
    FromBigButton = 8,
    FromNewServices = 16,
    ErrorValidateStatusCode = 32,
    ErrorValidateCommunication = 64,
    ErrorValidate = 128,

    // Added for the names the callers use that stand for no existing member.
    Service = 0,

    // Other names the callers use for the members above.
    Normal = FromMainMenu,
    Search = FromSearch,
    Top = FromTopButton,
    TopService = FromTopButton,
    Big = FromBigButton,
    AddServiceNew = FromNewServices,
    ValidationHttpFail = ErrorValidateStatusCode,
    ValidationWcfFail = ErrorValidateCommunication,
    ValidationInternalFail = ErrorValidate
}
