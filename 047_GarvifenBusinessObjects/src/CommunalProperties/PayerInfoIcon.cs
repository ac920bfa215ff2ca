/*
 * Icons for payer information lines, where None is 0.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum PayerInfoIcon
    {
        None = 0,

        Person = 1,

        GeoTag = 2
    }
}
