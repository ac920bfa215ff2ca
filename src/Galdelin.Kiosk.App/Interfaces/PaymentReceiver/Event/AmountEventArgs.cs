/*
 * Event data for an amount check of the payments receiver: the amount and the payments it
 * concerns, if any.
 */
using System;
using Galdelin.Kiosk.Common.Interfaces.ClientService;

namespace Interfaces.PaymentReceiver.Event
{
    public class AmountEventArgs(decimal amount, IClienveldeNix[] clientServices) : EventArgs
    {
        public decimal Amount { get; } = amount;

        public IClienveldeNix[] ClientServices { get; } = clientServices;
    }
}
