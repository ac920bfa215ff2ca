/*
 * Immutable event data with two flags fixed at construction, BillInValidator and BillInStacker,
 * each read back exactly as the constructor received it.
 */
using System;

namespace Interfaces.CashValidator.Events
{
    public class PowerUpEventArgs : EventArgs
    {
        private readonly bool bBillInValidator;
        private readonly bool bBillInStacker;

        public PowerUpEventArgs(bool bBillInValidator, bool bBillInStacker)
        {
            this.bBillInValidator = bBillInValidator;
            this.bBillInStacker = bBillInStacker;
        }

        public bool BillInValidator => bBillInValidator;
        public bool BillInStacker => bBillInStacker;
    }
}
