/*
 * Immutable event data carrying one validator failure code, set by the constructor and read
 * through ValidatorFailureCode; no message or other detail is attached.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class FailureEventArgs : EventArgs
    {
        private readonly ValidatorFailureCode validatorFailureCode;

        public FailureEventArgs(ValidatorFailureCode validatorFailureCode)
        {
            this.validatorFailureCode = validatorFailureCode;
        }

        public ValidatorFailureCode ValidatorFailureCode => validatorFailureCode;
    }
}
