/*
 * The service search used on the cart page.
 */
namespace Galdelin.Kiosk.Common.Interfaces.Search
{
    public interface ICartSearchContext : ISearchContext
    {
    }
}
