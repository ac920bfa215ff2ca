/*
 * Immutable event data carrying the reject code for a refused bill; the code is fixed by the
 * constructor and read through ValidatorRejectCode.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class RejectingBillEventArgs : EventArgs
    {
        private readonly ValidatorRejectCode validatorRejectCode;

        public RejectingBillEventArgs(ValidatorRejectCode validatorRejectCode)
        {
            this.validatorRejectCode = validatorRejectCode;
        }

        public ValidatorRejectCode ValidatorRejectCode => validatorRejectCode;
    }
}
