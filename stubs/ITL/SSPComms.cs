/*
 * STAND-IN for the eSSP transport of ITL's library (not served), with only the members that
 * NVValidator and PayoutValidator call. SSPComms opens the serial port (9600 or the given rate,
 * 8 data bits, no parity, 2 stop bits), sends one command and reads its reply through SspPacket,
 * keeps the sequence bit (a sync starts it over) and the encrypted-packet count, and runs the
 * Diffie-Hellman half of the key exchange: InitiateSSPHostKeys picks a prime generator and
 * modulus and the host's intermediate key, CreateSSPHostEncryptionKey turns the slave's
 * intermediate key into the negotiated half of the AES key.
 */
using System.IO.Ports;
using System.Numerics;
using System.Security.Cryptography;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    /// <summary>
    /// Outcome of the last exchange of a command.
    /// </summary>
    public enum PORT_STATUS
    {
        PORT_CLOSED,
        PORT_ERROR,
        SSP_REPLY_OK,
        SSP_PACKET_ERROR,
        SSP_CMD_TIMEOUT
    }

    /// <summary>
    /// The two halves of the AES key: a fixed one and the one negotiated by the key exchange.
    /// </summary>
    public class SSP_FULL_KEY
    {
        public ulong FixedKey { get; set; }
        public ulong VariableKey { get; set; }
    }

    /// <summary>
    /// Values of one Diffie-Hellman key exchange.
    /// </summary>
    public class SSP_KEYS
    {
        public ulong Generator { get; set; }
        public ulong Modulus { get; set; }
        public ulong HostRandom { get; set; }
        public ulong HostInter { get; set; }
        public ulong SlaveInterKey { get; set; }
        public ulong KeyHost { get; set; }
    }

    /// <summary>
    /// One command and its reply. CommandData[0] is the command code; the reply's first byte is
    /// the generic status (0xF0 for OK).
    /// </summary>
    public class SSP_COMMAND
    {
        public string ComPort { get; set; }
        public int BaudRate { get; set; }
        public bool EncryptionStatus { get; set; }
        public SSP_FULL_KEY Key { get; } = new SSP_FULL_KEY();
        public byte[] CommandData { get; } = new byte[255];
        public byte CommandDataLength { get; set; }
        public byte[] ResponseData { get; } = new byte[255];
        public byte ResponseDataLength { get; set; }
        public PORT_STATUS ResponseStatus { get; set; }
    }

    /// <summary>
    /// Handed to every SSPSendCommand call; the drivers read nothing from it.
    /// </summary>
    public class SSP_COMMAND_INFO
    {
    }

    public class SSPComms
    {
        private const byte SyncCommand = 0x11;
        private const byte KeyExchangeCommand = 0x4C;
        private const int Retries = 3;
        private const int ReplyTimeout = 500;

        private SerialPort port;
        private byte sequence = 0x80;
        private uint encryptionCount;

        public bool OpenSSPComPort(string portName, int baudRate, out SerialPort serialPort)
        {
            port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.Two)
            {
                ReadTimeout = ReplyTimeout,
                WriteTimeout = ReplyTimeout
            };
            serialPort = port;
            try
            {
                port.Open();
                return true;
            }
            catch (Exception)
            {
                port = new SerialPort();
                serialPort = port;
                return false;
            }
        }

        /// <summary>
        /// Sends cmd and fills its reply. Returns false, with ResponseStatus saying why, when the port
        /// is closed or no valid reply came after the retries.
        /// </summary>
        public bool SSPSendCommand(SSP_COMMAND cmd, SSP_COMMAND_INFO info)
        {
            if (port == null || !port.IsOpen)
            {
                cmd.ResponseStatus = PORT_STATUS.PORT_CLOSED;
                return false;
            }

            if (cmd.CommandData[0] == SyncCommand && !cmd.EncryptionStatus)
            {
                sequence = 0x80;
            }

            byte[] key = cmd.EncryptionStatus ? SspPacket.Key(cmd.Key.FixedKey, cmd.Key.VariableKey) : null;
            byte[] data = cmd.EncryptionStatus
                ? SspPacket.Encrypt(key, encryptionCount, cmd.CommandData, cmd.CommandDataLength)
                : cmd.CommandData.AsSpan(0, cmd.CommandDataLength).ToArray();
            byte[] packet = SspPacket.Build(sequence, data, data.Length);

            byte[] reply = null;
            for (int attempt = 0; attempt < Retries && reply == null; attempt++)
            {
                try
                {
                    port.DiscardInBuffer();
                    port.Write(packet, 0, packet.Length);
                    reply = SspPacket.Read(port.ReadByte, out byte replySequence);
                    if (reply != null && replySequence != sequence)
                    {
                        reply = null;
                    }
                    cmd.ResponseStatus = reply == null ? PORT_STATUS.SSP_PACKET_ERROR : PORT_STATUS.SSP_REPLY_OK;
                }
                catch (TimeoutException)
                {
                    cmd.ResponseStatus = PORT_STATUS.SSP_CMD_TIMEOUT;
                }
                catch (Exception)
                {
                    cmd.ResponseStatus = PORT_STATUS.PORT_ERROR;
                    return false;
                }
            }
            if (reply == null)
            {
                return false;
            }

            if (cmd.EncryptionStatus)
            {
                encryptionCount++;
                reply = SspPacket.Decrypt(key, encryptionCount, reply);
                if (reply == null)
                {
                    cmd.ResponseStatus = PORT_STATUS.SSP_PACKET_ERROR;
                    return false;
                }
                encryptionCount++;
            }
            else if (cmd.CommandData[0] == KeyExchangeCommand)
            {
                encryptionCount = 0;
            }

            Array.Clear(cmd.ResponseData);
            reply.CopyTo(cmd.ResponseData, 0);
            cmd.ResponseDataLength = (byte)reply.Length;
            sequence ^= 0x80;
            return true;
        }

        /// <summary>
        /// Picks a prime generator and a larger prime modulus, the host's secret and its
        /// intermediate key (generator ^ secret mod modulus).
        /// </summary>
        public bool InitiateSSPHostKeys(SSP_KEYS keys, SSP_COMMAND cmd)
        {
            keys.Generator = RandomPrime(1u << 20, 1u << 30);
            keys.Modulus = RandomPrime(1u << 30, 1u << 31);
            keys.HostRandom = (ulong)RandomNumberGenerator.GetInt32(2, int.MaxValue);
            keys.HostInter = (ulong)BigInteger.ModPow(keys.Generator, keys.HostRandom, keys.Modulus);
            return true;
        }

        /// <summary>
        /// The negotiated key: the slave's intermediate key ^ host secret mod modulus.
        /// </summary>
        public bool CreateSSPHostEncryptionKey(SSP_KEYS keys)
        {
            keys.KeyHost = (ulong)BigInteger.ModPow(keys.SlaveInterKey, keys.HostRandom, keys.Modulus);
            return true;
        }

        private static ulong RandomPrime(uint from, uint to)
        {
            while (true)
            {
                uint candidate = (uint)RandomNumberGenerator.GetInt32((int)from, (int)(to - 1)) | 1;
                bool prime = true;
                for (uint divisor = 3; (ulong)divisor * divisor <= candidate; divisor += 2)
                {
                    if (candidate % divisor == 0)
                    {
                        prime = false;
                        break;
                    }
                }
                if (prime)
                {
                    return candidate;
                }
            }
        }
    }
}
