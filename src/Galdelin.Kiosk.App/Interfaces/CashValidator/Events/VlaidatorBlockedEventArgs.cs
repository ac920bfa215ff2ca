/*
 * Event data holding a read-only, nullable validator state fixed at construction; null means no
 * state was supplied.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class VlaidatorBlockedEventArgs: EventArgs
    {
        public ValidatorState? State { get; }

        public VlaidatorBlockedEventArgs(ValidatorState? state)
        {
            State = state;
        }
    }
}
