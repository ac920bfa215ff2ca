/*
 * Progress of a running card terminal operation, raised by the terminal at each step (card read,
 * authorization, PIN entry and so on).
 */
using System;
using Interfaces.PosTerminal.Enums;

namespace Interfaces.PosTerminal.Events
{
    public class PaymentStateEventArgs : EventArgs
    {
        public PaymentStateEventArgs(PosOperationStatus status)
        {
            Status = status;
        }

        public PosOperationStatus Status { get; }
    }
}
