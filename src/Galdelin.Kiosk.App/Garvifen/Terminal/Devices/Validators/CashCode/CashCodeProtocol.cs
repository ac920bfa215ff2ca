/*
 * The wire layout of the CashCode (CCNET) exchange that CashCodeValidator uses: the command codes,
 * the command and reply headers and one record of the 24-slot bill table. Every frame starts with
 * the sync byte and the validator's address, then the length of the whole frame, CRC included; a
 * command frame adds its command code. The structures are packed, so Marshal.SizeOf gives their
 * size on the wire: 4 bytes for a command header, 3 for a reply header and 5 for a bill record.
 */
using System.Runtime.InteropServices;

namespace Garvifen.Terminal.Devices.Validators.CashCode
{
    /// <summary>
    /// Command codes sent in CC_CMDHDR.cmd. The poll command is written as a fixed frame and has no
    /// member here. CC_CMD_END is one past the last code; SendCommand refuses it and anything
    /// above it.
    /// </summary>
    public enum CC_COMMAND : byte
    {
        CC_CMD_RESET = 0x30,
        CC_CMD_GET_STATUS = 0x31,
        CC_CMD_SET_SECURITY = 0x32,
        CC_CMD_ENABLE_BILLS = 0x34,
        CC_CMD_STACK = 0x35,
        CC_CMD_RETURN = 0x36,
        CC_CMD_IDENTIFICATION = 0x37,
        CC_CMD_HOLD = 0x38,
        CC_CMD_GET_BILL_TABLE = 0x41,
        CC_CMD_END = 0x42
    }

    /// <summary>
    /// Header of a command frame: sync, address, frame length, command code; the data and the
    /// CRC-16 follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CC_CMDHDR
    {
        public byte sync;
        public byte addr;
        public byte len;
        public byte cmd;
    }

    /// <summary>
    /// Header of a reply frame: sync, address, frame length; the data and the CRC-16 follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CC_RSPHDR
    {
        public byte sync;
        public byte addr;
        public byte len;
    }

    /// <summary>
    /// One slot of the bill table reply: the first digits of the denomination, the three-letter
    /// country code in ASCII and the power of ten the digits are multiplied by. A zero bDenom marks
    /// an empty slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct CC_BILLTAB_REC
    {
        public byte bDenom;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public char[] szCountryCode;
        public byte bDenomScale;
    }

    public partial class CashCodeValidator
    {
        /// <summary>
        /// First byte of every frame in both directions.
        /// </summary>
        const byte SYNC_CHAR = 0x02;
        /// <summary>
        /// Address of a bill validator on the bus; replies carry the same address.
        /// </summary>
        const byte HOST_ADDR = 0x03;
    }
}
