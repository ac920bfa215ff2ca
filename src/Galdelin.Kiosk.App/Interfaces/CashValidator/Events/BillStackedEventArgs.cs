/*
 * Event data for a bill or coin taken into the stacker: its value, currency, kind and whether the
 * device flagged it as fake.
 */
using System;
using Galdelin.Kiosk.Data.Enums;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class BillStackedEventArgs : EventArgs
    {
        public BillStackedEventArgs(decimal denomination, ValidatorCurrency validatorCurrency, BillType billType = default, bool fake = false)
        {
            Denomination = denomination;
            ValidatorCurrency = validatorCurrency;
            BillType = billType;
            Fake = fake;
        }

        public decimal Denomination { get; }

        public ValidatorCurrency ValidatorCurrency { get; }

        public BillType BillType { get; }

        public bool Fake { get; }
    }
}
