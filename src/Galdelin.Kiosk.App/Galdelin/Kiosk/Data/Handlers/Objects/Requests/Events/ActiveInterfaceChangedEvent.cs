/*
 * Published when the network interface the kiosk goes out through changes.
 */
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using MediatR;

namespace Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;

public class ActiveInterfaceChangedEvent : INotification
{
    public INetworkDevice? Interface { get; }

    public ActiveInterfaceChangedEvent(INetworkDevice? @interface)
    {
        Interface = @interface;
    }
}
