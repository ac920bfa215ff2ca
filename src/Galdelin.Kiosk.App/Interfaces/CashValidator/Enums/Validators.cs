/*
 * Bit flags for validator kinds; Null has the same bits as Safe | Payout (0x30), and Auto sets all
 * six (0x3F). The drivers' names share those bits: NV9 is ITL, Jcm is JCM, SmartPayout and SmartPayoutValidator are Payout,
 * All and UNDEFINED are Auto (search every kind). CashFlowBNF and NV200v2 add a bit of their own to
 * CashFlow and NV9, so a mask of either still selects that driver; ValidatorBC is a kind of its own.
 */
using System;

namespace Interfaces.CashValidator.Enums
{
	[Flags]
	public enum Validators
	{
		ITL = 0x01,
		NV9 = ITL,
		CashCode = 0x02,
		CashFlow = 0x04,
		JCM = 0x08,
		Jcm = JCM,
		Safe = 0x10,
		Payout = 0x20,
		SmartPayout = Payout,
		SmartPayoutValidator = Payout,
		Null = 0x30,
		Auto = 0x3F,
		All = Auto,
		UNDEFINED = Auto,
		CashFlowBNF = CashFlow | 0x40,
		NV200v2 = NV9 | 0x80,
		ValidatorBC = 0x100
	}
}
