/*
 * STAND-IN (part of the eSSP transport replacement for ITL's library, which is not served): the
 * packet layer both ends of an eSSP link share, used by SSPComms and by the validator device
 * stand-in. A packet is STX (0x7F), the sequence bit with the slave address, the data length, the
 * data and a CRC-16 (polynomial 0x8005, seed 0xFFFF, low byte first) over everything after STX.
 * Every 0x7F after the STX is sent twice. Once keys are negotiated, data may be sent encrypted:
 * 0x7E, then AES-128 (ECB) blocks holding the plain length, a 32-bit packet count, the data,
 * random packing to a whole number of blocks and a CRC-16 of the block contents. The key is the
 * fixed 64-bit half and the negotiated 64-bit half, each low byte first.
 */
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    internal static class SspPacket
    {
        public const byte Stx = 0x7F;
        public const byte EncryptedMarker = 0x7E;

        public static ushort Crc16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x8005) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Builds the stuffed packet for one data block.
        /// </summary>
        public static byte[] Build(byte seqAndAddress, byte[] data, int length)
        {
            var body = new byte[length + 4];
            body[0] = seqAndAddress;
            body[1] = (byte)length;
            Array.Copy(data, 0, body, 2, length);
            ushort crc = Crc16(body, 0, length + 2);
            body[length + 2] = (byte)crc;
            body[length + 3] = (byte)(crc >> 8);

            var packet = new List<byte> { Stx };
            foreach (byte b in body)
            {
                packet.Add(b);
                if (b == Stx)
                {
                    packet.Add(Stx);
                }
            }
            return packet.ToArray();
        }

        /// <summary>
        /// Reads one packet from the stream, skipping anything before an STX. Returns null when the
        /// CRC does not match; read timeouts and a closed stream surface as the stream's exceptions.
        /// </summary>
        public static byte[] Read(Func<int> readByte, out byte seqAndAddress)
        {
            int b;
            do
            {
                b = readByte();
            }
            while (b != Stx);

            int NextUnstuffed()
            {
                int value = readByte();
                if (value == Stx)
                {
                    int second = readByte();
                    if (second != Stx)
                    {
                        throw new InvalidDataException("Single STX inside an eSSP packet");
                    }
                }
                return value;
            }

            seqAndAddress = (byte)NextUnstuffed();
            byte length = (byte)NextUnstuffed();
            var body = new byte[length + 4];
            body[0] = seqAndAddress;
            body[1] = length;
            for (int i = 0; i < length + 2; i++)
            {
                body[i + 2] = (byte)NextUnstuffed();
            }

            ushort crc = Crc16(body, 0, length + 2);
            if (body[length + 2] != (byte)crc || body[length + 3] != (byte)(crc >> 8))
            {
                return null;
            }
            return body.AsSpan(2, length).ToArray();
        }

        public static byte[] Key(ulong fixedKey, ulong variableKey)
        {
            var key = new byte[16];
            BinaryPrimitives.WriteUInt64LittleEndian(key.AsSpan(0, 8), fixedKey);
            BinaryPrimitives.WriteUInt64LittleEndian(key.AsSpan(8, 8), variableKey);
            return key;
        }

        public static byte[] Encrypt(byte[] key, uint count, byte[] data, int length)
        {
            int plain = 1 + 4 + length + 2;
            int total = (plain + 15) / 16 * 16;
            var block = new byte[total];
            block[0] = (byte)length;
            BinaryPrimitives.WriteUInt32LittleEndian(block.AsSpan(1, 4), count);
            Array.Copy(data, 0, block, 5, length);
            RandomNumberGenerator.Fill(block.AsSpan(5 + length, total - plain));
            ushort crc = Crc16(block, 0, total - 2);
            block[total - 2] = (byte)crc;
            block[total - 1] = (byte)(crc >> 8);

            using var aes = Aes.Create();
            aes.Key = key;
            var result = new byte[total + 1];
            result[0] = EncryptedMarker;
            aes.EncryptEcb(block, PaddingMode.None).CopyTo(result, 1);
            return result;
        }

        /// <summary>
        /// Opens data that starts with the 0x7E marker. Returns null when the length, the CRC or the
        /// count does not match.
        /// </summary>
        public static byte[] Decrypt(byte[] key, uint expectedCount, byte[] data)
        {
            if (data.Length < 17 || data[0] != EncryptedMarker || (data.Length - 1) % 16 != 0)
            {
                return null;
            }
            using var aes = Aes.Create();
            aes.Key = key;
            byte[] block = aes.DecryptEcb(data.AsSpan(1), PaddingMode.None);
            ushort crc = Crc16(block, 0, block.Length - 2);
            int length = block[0];
            if (block[^2] != (byte)crc || block[^1] != (byte)(crc >> 8) || 7 + length > block.Length
                || BinaryPrimitives.ReadUInt32LittleEndian(block.AsSpan(1, 4)) != expectedCount)
            {
                return null;
            }
            return block.AsSpan(5, length).ToArray();
        }
    }
}
