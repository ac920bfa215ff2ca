/*
 * Event data for notes being paid out, floated, emptied or held at a reset: the notes concerned.
 */
using System;
using System.Collections.Generic;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class DispensingBillEventArgs : EventArgs
    {
        public DispensingBillEventArgs(List<BillInfo> bills)
        {
            Bills = bills;
        }

        public List<BillInfo> Bills { get; }
    }
}
