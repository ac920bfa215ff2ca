/*
 * A named network interface with a settable priority and change notifications.
 */
using System.ComponentModel;

namespace Interfaces.Network
{
    public interface INetworkInterfaceSetting : INotifyPropertyChanged
    {
        string Name { get; set; }
        int Priority { get; set; }
    }
}
