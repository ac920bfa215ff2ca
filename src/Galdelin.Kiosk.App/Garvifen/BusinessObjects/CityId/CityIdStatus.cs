/*
 * Status tiers: Default is 0, Silver is 1 and Gold is 2.
 */
namespace Garvifen.BusinessObjects.CityId
{
    public enum CityIdStatus
    {
        Default = 0,

        Silver = 1,

        Gold = 2
    }
}
