/*
 * Icons for payer information lines, where None is 0.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum PayerInfoIcon
    {
        None = 0,

        Person = 1,

        GeoTag = 2,

        // Added for the names the callers use that stand for no existing member.
        PersonalAccount = 3,

        // Other names the callers use for the members above.
        NotSet = None,
        ContractNumber = Person,
        Address = GeoTag
    }
}
