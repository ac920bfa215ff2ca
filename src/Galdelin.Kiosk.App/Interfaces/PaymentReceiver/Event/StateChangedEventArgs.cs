/*
 * Event data carrying the payments receiver's new state.
 */
using System;
using Garvifen.BusinessObjects.PR;

namespace Interfaces.PaymentReceiver.Event
{
    public class StateChangedEventArgs(PrState state) : EventArgs
    {
        public PrState State { get; } = state;
    }
}
