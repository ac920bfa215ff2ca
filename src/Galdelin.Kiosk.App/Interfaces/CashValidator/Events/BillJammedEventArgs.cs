/*
 * Event data for a jammed bill: whether it is stuck in the validator, in the cassette, or both.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class BillJammedEventArgs : EventArgs
    {
        public BillJammedEventArgs(bool inValidator, bool inCassette)
        {
            InValidator = inValidator;
            InCassette = inCassette;
        }

        public bool InValidator { get; }

        public bool InCassette { get; }
    }
}
