/*
 * Immutable event data naming a bill's denomination and currency for an escrow event; both values
 * are set once by the constructor and exposed read-only.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class EscrowBillEventArgs: EventArgs
    {
        private readonly ulong ulDenom;
        private readonly ValidatorCurrency validatorCurrency;

        public EscrowBillEventArgs(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            this.ulDenom = ulDenom;
            this.validatorCurrency = validatorCurrency;
        }

        /// <summary>
        /// Denomination returns the constructor's ulDenom unchanged.
        /// </summary>
        public ulong Denomination => ulDenom;
        public ValidatorCurrency ValidatorCurrency => validatorCurrency;
    }
}
