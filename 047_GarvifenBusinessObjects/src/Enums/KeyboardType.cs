/*
 * Input keyboard kinds serialized by member name through EnumMember. The values are implicit from
 * None = 0 to AmountEnter = 8.
 */
namespace Garvifen.BusinessObjects.Enums
{
    using System.Runtime.Serialization;

    [DataContract(Name = "KeyboardType", Namespace = "")]
    public enum KeyboardType
    {
        [EnumMember]
        None,

        [EnumMember]
        AutoComplete,

        [EnumMember]
        Date,

        [EnumMember]
        Number,

        [EnumMember]
        Phone,

        [EnumMember]
        Text,

        [EnumMember]
        Password,

        [EnumMember]
        NumberWithSelect,

        [EnumMember]
        AmountEnter
    }
}
