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

    // Added for the names the callers use that stand for no existing member.
    [EnumMember]
    SourceFromCart = 8192,
    [EnumMember]
    QuickPay = 16384,
    [EnumMember]
    Restored = 32768,
    [EnumMember]
    External = 65536,
    [EnumMember]
    WiaCityApp = 131072,
    [EnumMember]
    BrowserPaymentClient = 262144,
    [EnumMember]
    MultyServicesCartServices = 524288,
    [EnumMember]
    Scan = 1048576,
    [EnumMember]
    ПовторитиПлатеж = 2097152,

    // Other names the callers use for the members above.
    Local = Unknown,
    SourceNew = NewService,
    SourceGroup = Group,
    SourcePopular = TopServices,
    SourceButton = ServiceButton,
    Change = MoneyChange,
    WeChooseBatch = PaymentBatch
}
