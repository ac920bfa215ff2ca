/*
 * Mutable bill description with public fields and no validation, so any combination of flags is
 * accepted.
 */
namespace Interfaces.CashValidator.Enums
{
    public class BillInfo
    {
        public ulong UlDenomination;
        public ValidatorCurrency ValidatorCurrency;
        public bool BEnabled;
        public bool BEscrow;
        public bool BHighSecurity;
        public bool BFake;
    }
}
