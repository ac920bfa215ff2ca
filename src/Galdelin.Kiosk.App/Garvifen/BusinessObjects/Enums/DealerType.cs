/*
 * Dealer kinds: Deafult is 0 and Fop2 is 3, and 1 and 2 are unnamed.
 */
namespace Garvifen.BusinessObjects.Enums
{
    public enum DealerType
    {
        Deafult = 0,

        Fop2 = 3
    }
}
