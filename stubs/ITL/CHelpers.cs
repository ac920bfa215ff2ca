/*
 * STAND-IN (part of the eSSP transport replacement): the byte conversions the ITL drivers call on
 * reply data. Multi-byte channel values are sent low byte first; the serial number is sent high
 * byte first.
 */
using System.Buffers.Binary;
using System.Text;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    public static class CHelpers
    {
        /// <summary>
        /// Four bytes from index, low byte first.
        /// </summary>
        public static int ConvertBytesToInt32(byte[] data, int index)
        {
            return BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(index, 4));
        }

        /// <summary>
        /// Two bytes from index, low byte first.
        /// </summary>
        public static short ConvertBytesToInt16(byte[] data, int index)
        {
            return BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(index, 2));
        }

        /// <summary>
        /// Four bytes, low byte first, as a command's value parameter.
        /// </summary>
        public static byte[] ConvertIntToBytes(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
            return bytes;
        }

        /// <summary>
        /// Four bytes from index, high byte first; -1 when the array is too short.
        /// </summary>
        public static int ConvertByteArrayToUInt32(byte[] data, int index)
        {
            if (data == null || index < 0 || index + 4 > data.Length)
            {
                return -1;
            }
            return BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(index, 4));
        }

        public static byte[] ConvertAsciiStrToByteArray(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        public static string ConvertByteArrayToAsciiStr(byte[] data, int index, int count)
        {
            return Encoding.ASCII.GetString(data, index, count);
        }
    }
}
