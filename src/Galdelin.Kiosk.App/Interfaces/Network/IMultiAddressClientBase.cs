/*
 * A client that opens against several addresses with a reserve URI. It reports the outcome of
 * opening through two events and exposes the WCF channel state.
 */
using System;
using System.ServiceModel;
using Garvifen.BusinessObjects;
using Interfaces.Network.Event;

namespace Interfaces.Network
{
    public interface IMultiAddressClientBase
    {
        void Open();

        Address[] Addresses { get; }

        Uri Reserve { get; }

        CommunicationState ChanelState { get; }

        void CloseCommunicator();

        event EventHandler<NetworkAddressEventArgs> OnOpened;
        event EventHandler<NetworkAddressEventArgs> OnOpenFailed;
    }
}
