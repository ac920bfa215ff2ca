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

        WaterSupply = 7
    }
}
