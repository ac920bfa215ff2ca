/*
 * Icon kinds for communal services, numbered from None = 0 to WaterSupply = 7.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum ServiceTypeIcon
    {
        None = 0,

        Electricity = 1,

        Garbage = 2,

        Gas = 3,

        Heating = 4,

        Home = 5,

        Internet = 6,

        WaterSupply = 7,

        // Added for the names the callers use that stand for no existing member.
        CommunalServices = 8,

        // Other names the callers use for the members above.
        NotSet = None,
        Default = None
    }
}
