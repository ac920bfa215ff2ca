/*
 * Event data types of the payments receiver's payout events.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class PayoutAmountEventArgs : EventArgs
    {
    }

    public class ErrorPayoutEventArgs : EventArgs
    {
    }
}
