/*
 * Command codes whose failed send PayoutValidator.SendCommand reports as false instead of throwing:
 * the sync and the key exchange steps, which Reset and the reconnect loops use to test the link.
 */
namespace Garvifen.Terminal.Devices.Validators.CashValidator.ITLPayout
{
	public static class PayoutCommands
	{
		public static readonly HashSet<byte> NotLogErrorCmds = new HashSet<byte> { 0x11, 0x4A, 0x4B, 0x4C };
	}
}
