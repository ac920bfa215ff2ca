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
    ValidateAndPayment = 6
}
