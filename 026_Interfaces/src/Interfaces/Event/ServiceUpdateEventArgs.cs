/*
 * Payload of IRemoteController.ServicesUpdated, raised when the kiosk's services have been updated.
 * Its subscribers read nothing from it.
 */
namespace Interfaces.Event
{
    public class ServiceUpdateEventArgs : EventArgs
    {
    }
}
