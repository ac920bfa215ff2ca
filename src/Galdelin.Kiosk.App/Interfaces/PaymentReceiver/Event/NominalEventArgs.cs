/*
 * Event data naming the nominal of a bill the payments receiver refused or holds.
 */
using System;

namespace Interfaces.PaymentReceiver.Event
{
    public class NominalEventArgs(int nominal) : EventArgs
    {
        public int Nominal { get; } = nominal;
    }
}
