/*
 * Currencies a validator reports; UNK is 0, so default(ValidatorCurrency) is UNK.
 */
namespace Interfaces.CashValidator.Enums
{
	public enum ValidatorCurrency
	{
		UNK,
		UAH,
		RUR,
		USD,
		EUR,
		MAX
	}
}
