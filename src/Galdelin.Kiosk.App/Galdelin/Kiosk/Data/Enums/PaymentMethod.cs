/*
 * Numbers each payment channel the kiosk can use and marks every member for data contract
 * serialization. That serialization writes the member name, not its number.
 */
using System.Runtime.Serialization;

namespace Galdelin.Kiosk.Data.Enums;

[DataContract(Name = "PaymentMethod", Namespace = "")]
public enum PaymentMethod
{
    /// <summary>
    /// NotSpecified is 0, the value of an unset field.
    /// </summary>
    [EnumMember]
    NotSpecified = 0,
    /// <summary>
    /// These ids differ from PaymentMethodTypes: Cashless is 2 here but 5 there, so one enum cannot
    /// be cast into the other.
    /// </summary>
    [EnumMember]
    Cash = 1,
    [EnumMember]
    Cashless = 2,
    [EnumMember]
    OtpCard = 3,
    [EnumMember]
    BisCard = 4,
    [EnumMember]
    Qr = 5,
    [EnumMember]
    TasLink = 6,
    [EnumMember]
    City24Qr = 7,
    [EnumMember]
    MasterPass = 8,
    [EnumMember]
    Pos = 9,
    [EnumMember]
    Platon = 10,
    [EnumMember]
    LiqPayQr = 11,
    [EnumMember]
    Pos2 = 12,
    [EnumMember]
    TasLinkC2C = 13,
    [EnumMember]
    TasHold = 14,
    [EnumMember]
    PosVostok = 15,
    [EnumMember]
    PlatonC2A = 16,
    [EnumMember]
    PosVerifone = 17,
    [EnumMember]
    Tranzzo = 18,
    /// <summary>
    /// The numbers jump from 19 to 21, from 26 to 32, and later up to 116. DataContractSerializer
    /// cannot write a value that is not a declared member.
    /// </summary>
    [EnumMember]
    PAX = 19,
    [EnumMember]
    PAXIbox = 21,
    [EnumMember]
    Upc = 23,
    [EnumMember]
    City24Card = 24,
    [EnumMember]
    MoneyTransfers = 25,
    [EnumMember]
    MockNcp = 26,
    [EnumMember]
    MonoCashoutViaGenesis = 32,
    [EnumMember]
    TasLinkCashoutViaGenesis = 34,
    [EnumMember]
    Prozora = 35,
    [EnumMember]
    MonoQrAcquiring = 37,
    [EnumMember]
    MtbC2A = 63,
    [EnumMember]
    MtbEcom = 64,
    [EnumMember]
    City24Next = 80,
    [EnumMember]
    Sense = 84,
    [EnumMember]
    SenseC2A = 85,
    [EnumMember]
    BKD = 86,
    [EnumMember]
    NovaPoshtaRefund = 95,
    [EnumMember]
    QrNbu = 96,
    
    [EnumMember]
    QuavotraCashdesk = 116,

    // Added for the names the callers use that stand for no existing member.
    [EnumMember]
    Nfc = 200,
    [EnumMember]
    AllTypesFirstScreen = 201,
    [EnumMember]
    Unknown_New = 202,
    [EnumMember]
    Terminals = 203,
    [EnumMember]
    Express = 210,
    [EnumMember]
    IDTechMotoPayClover = 211,
    [EnumMember]
    PayOnTerminalSdk = 212,
    [EnumMember]
    SberPosF2F = 213,
    [EnumMember]
    NewPosPol2000 = 214,
    [EnumMember]
    WoyousaImba = 215,
    [EnumMember]
    DSMECR311 = 216,

    // Other names the callers use for the members above.
    NotSet = NotSpecified,
    NotSelected = NotSpecified,
    Unknown = NotSpecified,
    Undefined = NotSpecified,
    Undefinited = NotSpecified,
    InCash = Cash,
    Card = Pos,
    ingenico = Pos,
    verifone = PosVerifone,
    pax = PAX
}
