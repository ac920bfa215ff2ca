/*
 * Flags recording where a payment started, one bit per entry point, so a payment reached through
 * several entry points carries a combination.
 */
using System.Runtime.Serialization;

namespace Galdelin.Kiosk.Data.Enums;

[DataContract(Name = "PaymentSource", Namespace = "")]
[Flags]
public enum PaymentSource
{
    /// <summary>
    /// Unknown is 0 and sets no bit, and HasFlag(Unknown) is true for any value, so test for it by
    /// equality. For example, Search | NFC is 2 + 4096 = 4098.
    /// </summary>
    [EnumMember]
    Unknown = 0,
    [EnumMember]
    Service = 1,
    [EnumMember]
    Search = 2,
    [EnumMember]
    TopServices = 4,
    [EnumMember]
    NewService = 8,
    [EnumMember]
    Group = 16,
    [EnumMember]
    PaymentBatch = 32,
    [EnumMember]
    MyBnk = 64,
    [EnumMember]
    PaymentSearch = 128,
    [EnumMember]
    MultiContext = 256,
    [EnumMember]
    ServiceButton = 512,
    [EnumMember]
    MoneyChange = 1024,
    [EnumMember]
    AdBanner = 2048,
    [EnumMember]
    NFC = 4096,
    [EnumMember]
    Local = 8192,
}
