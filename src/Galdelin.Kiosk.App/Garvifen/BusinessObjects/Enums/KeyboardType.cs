/*
 * Input keyboard kinds serialized by member name through EnumMember. The values are implicit from
 * None = 0 to AmountEnter = 8, then EngInput
 * and IpAddress are 9 and 10.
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
        AmountEnter,

        // Added for the names the callers use that stand for no existing member.
        [EnumMember]
        EngInput = 9,
        [EnumMember]
        IpAddress = 10,

        // Other names the callers use for the members above.
        Telephone = Phone,
        PhoneInput = Phone,
        PhoneKeyboard = Phone,
        Numeric = Number,
        NumberKeyboard = Number,
        DigitInput = Number,
        Decimal = AmountEnter,
        AmountInput = AmountEnter,
        TextKeyboard = Text,
        Alphanumeric = Text,
        AutoCompleteKeyboard = AutoComplete,
        DateInput = Date,
        DatePicker = Date,
        SelectInput = NumberWithSelect
    }
}
