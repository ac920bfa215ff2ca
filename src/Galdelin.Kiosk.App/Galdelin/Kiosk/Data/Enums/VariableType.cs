/*
 * Kinds of service variable, each serialized by its member name. VariableTypeConsts sorts them
 * into groups, and Temporary and Payment belong to none of them.
 */
using System.Runtime.Serialization;

namespace Galdelin.Kiosk.Data.Enums;

[DataContract(Name = "VariableType", Namespace = "")]
public enum VariableType
{
    [EnumMember]
    Undefined = -1,
    [EnumMember]
    Temporary = 0,
    [EnumMember]
    UserInput = 1,
    [EnumMember]
    Payment = 2,
    [EnumMember]
    PaymentParam = 3,
    [EnumMember]
    ValidateOnly = 4,
    [EnumMember]
    DisplayOnly = 5,
    [EnumMember]
    ValidateAndPayment = 6,

    // Added for the names the callers use that stand for no existing member.
    [EnumMember]
    MaskedProperty = 7,
    [EnumMember]
    Front = 8,
    [EnumMember]
    Local = 9,
    [EnumMember]
    Source = 10,
    [EnumMember]
    screen = 11,
    [EnumMember]
    TagSerialization = 12,
    [EnumMember]
    Json = 13,
    [EnumMember]
    Long = 14,
    [EnumMember]
    LocalCollection = 15,
    [EnumMember]
    SessionScope = 16,
    [EnumMember]
    Hidden = 17,
    [EnumMember]
    String = 18,
    [EnumMember]
    Variable = 19,
    [EnumMember]
    System = 20,
    [EnumMember]
    Verification = 21,
    [EnumMember]
    Core = 22,
    [EnumMember]
    Int = 23,

    // Other names the callers use for the members above.
    Unknown = Undefined,
    Input = UserInput,
    Property = UserInput,
    ApiValue = ValidateOnly,
    ApiPaymentValue = ValidateAndPayment,
    Info = DisplayOnly
}
