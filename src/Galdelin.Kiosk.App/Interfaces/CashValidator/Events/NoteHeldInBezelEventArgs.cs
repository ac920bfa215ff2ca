/*
 * Immutable event data for a note held in the bezel: the constructor fixes its denomination and
 * currency, which handlers read back unchanged through two getter-only properties.
 */
using System;
using Interfaces.CashValidator.Enums;

namespace Interfaces.CashValidator.Events
{
    public class NoteHeldInBezelEventArgs : EventArgs
    {
        private readonly ulong ulDenom;
        private readonly ValidatorCurrency validatorCurrency;

        public NoteHeldInBezelEventArgs(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            this.ulDenom = ulDenom;
            this.validatorCurrency = validatorCurrency;
        }

        public ulong Denomination => ulDenom;
        public ValidatorCurrency ValidatorCurrency => validatorCurrency;
    }
}
