/*
 * Event data for a busy validator: how long it stays busy.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class BusyEventArgs : EventArgs
    {
        public BusyEventArgs(ulong milliSec)
        {
            MilliSec = milliSec;
        }

        public ulong MilliSec { get; }
    }
}
