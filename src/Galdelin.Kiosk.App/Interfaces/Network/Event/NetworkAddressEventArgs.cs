/*
 * Event data of a multi-address client opening, or failing to open, an address.
 */
using System;

namespace Interfaces.Network.Event
{
    public class NetworkAddressEventArgs : EventArgs
    {
    }
}
