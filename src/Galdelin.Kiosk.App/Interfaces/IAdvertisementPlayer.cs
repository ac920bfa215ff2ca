/*
 * The player that shows advertisements on the kiosk's ad screen.
 */
namespace Interfaces
{
    public interface IAdvertisementPlayer
    {
    }
}
