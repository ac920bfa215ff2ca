/*
 * Event data listing incomplete payouts; Incompletes stays null until a caller assigns a list.
 */
using System;
using System.Collections.Generic;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class IncompleteEventArgs: EventArgs
    {
        public List<IncompletePayout> Incompletes { get; set; }
    }
}
