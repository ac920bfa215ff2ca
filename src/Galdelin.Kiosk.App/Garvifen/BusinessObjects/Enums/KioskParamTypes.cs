/*
 * Identifiers for kiosk parameters, serialized by member name through EnumMember. Every number is
 * explicit and the numbers are not contiguous, so each member keeps its value when others are
 * added or removed.
 */
namespace Garvifen.BusinessObjects.Enums
{
    using System.Runtime.Serialization;

    [DataContract(Name = "KioskParamTypes", Namespace = "")]
    public enum KioskParamTypes
    {
        [EnumMember]
        KioskID = 70,

        [EnumMember]
        KioskAddress = 71,

        [EnumMember]
        LimitProfile = 72,

        [EnumMember]
        OuterProfile = 73,

        [EnumMember]
        Places = 74,

        [EnumMember]
        BankOfficeCod = 75,

        [EnumMember]
        DefaultKioskGroup = 93,

        [EnumMember]
        PingFrequency = 94,

        [EnumMember]
        SerialNumber = 95,

        [EnumMember]
        KioskStreettype = 121,

        [EnumMember]
        KioskStreetname = 122,

        [EnumMember]
        KioskHouse = 123,

        [EnumMember]
        KioskOutdoors = 125,

        [EnumMember]
        CarryingAmount = 130
    }
}
