/*
 * Event data for a note a recycler moved from its store to the stacker.
 */
using System;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class BillTransferedToStackerEventArgs : EventArgs
    {
        public BillTransferedToStackerEventArgs(decimal denomination, ValidatorCurrency validatorCurrency, BillType billType)
        {
            Denomination = denomination;
            ValidatorCurrency = validatorCurrency;
            BillType = billType;
        }

        public decimal Denomination { get; }

        public ValidatorCurrency ValidatorCurrency { get; }

        public BillType BillType { get; }
    }
}
