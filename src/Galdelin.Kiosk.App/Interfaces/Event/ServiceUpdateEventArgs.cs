/*
 * Payload of IRemoteController.ServicesUpdated, raised when the kiosk's list of services has been
 * updated. Its subscribers read nothing from it.
 */
namespace Interfaces.Event
{
    public class ServiceUpdateEventArgs : EventArgs
    {
    }
}
