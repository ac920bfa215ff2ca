/*
 * Bit flags for validator kinds; Null has the same bits as Safe | Payout (0x30), and Auto sets all
 * six (0x3F).
 */
using System;

namespace Interfaces.CashValidator.Enums
{
	[Flags]
	public enum Validators
	{
		ITL = 0x01,
		CashCode = 0x02,
		CashFlow = 0x04,
		JCM = 0x08,
		Safe = 0x10,
		Payout = 0x20,
		Null = 0x30,
		Auto = 0x3F
	}
}
