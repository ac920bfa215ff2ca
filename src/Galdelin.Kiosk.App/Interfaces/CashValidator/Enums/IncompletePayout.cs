/*
 * Pairs a currency with the value requested and the value dispensed for one payout.
 */
namespace Interfaces.CashValidator.Enums
{
    public class IncompletePayout
    {
        public ValidatorCurrency Currency { get; set; }

        public int ValueDispensed { get; set; }

        public int ValueRequested { get; set; }
    }
}
