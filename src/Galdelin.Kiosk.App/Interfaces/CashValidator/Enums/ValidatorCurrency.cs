/*
 * Currencies a validator reports; UNK is 0, so default(ValidatorCurrency) is UNK. The number is the
 * kiosk's currency id (PaymentsReceiver compares it with the service's CurrencyId). The drivers'
 * own spellings of a currency are second names of its value; BYN and All (a currency no table
 * entry matched) have values of their own.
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
		MAX,
		BYN,
		All = 0xFF,
		Unknown = UNK,
		Undefined = UNK,
		Uah = UAH,
		Grn = UAH,
		Hryvna = UAH,
		RUB = RUR,
		Rub = RUR,
		Rur = RUR,
		Usd = USD,
		Dolls = USD,
		Eur = EUR,
		Euro = EUR
	}
}
