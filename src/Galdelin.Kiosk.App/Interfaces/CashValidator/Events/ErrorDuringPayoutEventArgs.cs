/*
 * Immutable event data for a payout error: the sum, its validator currency and the error code are
 * fixed in the constructor and only read back through getter properties.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class ErrorDuringPayoutEventArgs: EventArgs
    {
        private readonly ulong _sum;
        private readonly ValidatorCurrency _validatorCurrency;
        private readonly ErrorDuringPayoutCodes _error;

        public ErrorDuringPayoutEventArgs(ulong sum, ValidatorCurrency validatorCurrency, 
            ErrorDuringPayoutCodes error)
        {
            _sum = sum;
            _validatorCurrency = validatorCurrency;
            _error = error;
        }

        /// <summary>
        /// Sum is unsigned, so it can never be negative.
        /// </summary>
        public ulong Sum=> _sum;
        public ValidatorCurrency ValidatorCurrency => _validatorCurrency;
        public ErrorDuringPayoutCodes Error => _error;
    }
}
