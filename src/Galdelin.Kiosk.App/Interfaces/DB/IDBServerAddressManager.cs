/*
 * The stored addresses of the processing server and the kiosk's other remote services.
 */
namespace Interfaces.DB
{
    public interface IDBServerAddressManager
    {
    }
}
