/*
 * STAND-IN device, ITL eSSP side (NV9 with unit type 0x00, Smart Payout with 0x06), speaking the
 * packets of SspPacket. It answers the sync, the key exchange (generator, modulus, then its own
 * intermediate key; later packets may come encrypted with the negotiated key and a packet count),
 * the setup request (9 channels holding the note table's first nine values, protocol version 8),
 * protocol version (up to 8), inhibits, enable, disable, reset, serial number, display, the last
 * reject code, the payout enable/disable and level requests, and the poll: disabled, note read
 * (channel 0 while reading, then the channel in escrow), stacking, credit and stacked; a note it
 * does not know is reported read and rejecting in one poll, then rejected. A poll while a note is
 * in escrow accepts it; reject-banknote returns it (rejecting, then rejected).
 */
using System.Buffers.Binary;
using System.IO.Ports;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Garvifen.Terminal.Devices.Validators.CashValidator;

namespace ValidatorDevice;

public sealed class EsspDevice : Device
{
    private enum Phase { Disabled, Idle, Reading, Escrow, Stacking, Returning, Rejected }

    private const byte Ok = 0xF0;
    private const ulong FixedKey = 0x0123456701234567;
    private const int Channels = 9;

    private readonly byte unitType;
    private Phase phase = Phase.Disabled;
    private bool enabled;
    private bool resetPending = true;
    private int note;
    private byte lastRejectCode;
    private int inhibitMask;
    private ulong generator, modulus;
    private byte[] key;
    private uint count;
    private byte lastSequence = 0xFF;
    private byte[] lastPacket;

    public EsspDevice(byte unitType)
    {
        this.unitType = unitType;
    }

    protected override void Serve(SerialPort port)
    {
        byte[] data = SspPacket.Read(port.ReadByte, out byte sequence);
        if (data == null || data.Length == 0)
        {
            return;
        }
        if (sequence == lastSequence && lastPacket != null && data[0] != 0x11)
        {
            port.Write(lastPacket, 0, lastPacket.Length);
            return;
        }

        bool encrypted = data[0] == SspPacket.EncryptedMarker;
        byte[] reply;
        if (encrypted)
        {
            data = key == null ? null : SspPacket.Decrypt(key, count, data);
            if (data == null)
            {
                encrypted = false;
                reply = new byte[] { 0xFA };
            }
            else
            {
                count++;
                reply = Answer(data);
            }
        }
        else
        {
            reply = Answer(data);
        }

        if (encrypted)
        {
            reply = SspPacket.Encrypt(key, count++, reply, reply.Length);
        }
        lastSequence = sequence;
        lastPacket = SspPacket.Build(sequence, reply, reply.Length);
        port.Write(lastPacket, 0, lastPacket.Length);
    }

    private byte[] Answer(byte[] data)
    {
        switch (data[0])
        {
            case 0x11:
                lastSequence = 0xFF;
                return new[] { Ok };
            case 0x4A:
                generator = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(1, 8));
                return new[] { Ok };
            case 0x4B:
                modulus = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(1, 8));
                return new[] { Ok };
            case 0x4C:
                return KeyExchange(BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(1, 8)));
            case 0x05:
                return Setup();
            case 0x06:
                return new[] { data[1] <= 8 ? Ok : (byte)0xF8 };
            case 0x02:
                inhibitMask = data[1] | data[2] << 8;
                return new[] { Ok };
            case 0x0A:
                enabled = true;
                return new[] { Ok };
            case 0x09:
                enabled = false;
                return new[] { Ok };
            case 0x01:
                enabled = false;
                phase = Phase.Disabled;
                resetPending = true;
                key = null;
                return new[] { Ok };
            case 0x07:
                return Poll();
            case 0x08:
                if (phase == Phase.Escrow)
                {
                    phase = Phase.Returning;
                    lastRejectCode = 0x08;
                }
                return new[] { Ok };
            case 0x17:
                return new[] { Ok, lastRejectCode };
            case 0x0C:
                return new byte[] { Ok, 0x00, 0xBC, 0x61, 0x4E };
            case 0x21:
                return new[] { Ok }.Concat(Encoding.ASCII.GetBytes("UAH01001")).ToArray();
            case 0x22:
                return new byte[] { Ok, 0 };
            case 0x3C:
                return new byte[] { Ok, 0 };
            case 0x03:
            case 0x04:
            case 0x18:
            case 0x19:
            case 0x3B:
            case 0x5B:
            case 0x5C:
                return new[] { Ok };
            default:
                return new byte[] { 0xF2 };
        }
    }

    private byte[] KeyExchange(ulong hostInter)
    {
        ulong secret = (ulong)RandomNumberGenerator.GetInt32(2, int.MaxValue);
        ulong slaveInter = (ulong)BigInteger.ModPow(generator, secret, modulus);
        ulong negotiated = (ulong)BigInteger.ModPow(hostInter, secret, modulus);
        key = SspPacket.Key(FixedKey, negotiated);
        count = 0;
        var reply = new byte[9];
        reply[0] = Ok;
        BinaryPrimitives.WriteUInt64LittleEndian(reply.AsSpan(1), slaveInter);
        return reply;
    }

    /// <summary>
    /// Status, unit type, firmware, country, old multiplier, channel count, old values, security,
    /// multiplier, protocol version, a country code and a 32-bit value per channel.
    /// </summary>
    private byte[] Setup()
    {
        const int n = Channels;
        var reply = new byte[17 + 9 * n];
        reply[0] = Ok;
        reply[1] = unitType;
        Encoding.ASCII.GetBytes("0400UAH").CopyTo(reply, 2);
        reply[11] = 1;
        reply[12] = n;
        reply[13 + 2 * n + 2] = 1;
        reply[16 + 2 * n] = 8;
        for (int i = 0; i < n; i++)
        {
            reply[13 + i] = (byte)Math.Min(Denominations[i], 255);
            Encoding.ASCII.GetBytes("UAH").CopyTo(reply, 17 + 2 * n + 3 * i);
            BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(17 + 5 * n + 4 * i), Denominations[i]);
        }
        return reply;
    }

    private byte[] Poll()
    {
        var events = new List<byte> { Ok };
        if (resetPending)
        {
            events.Add(0xF1);
            resetPending = false;
        }
        byte channel = (byte)(NoteIndex(note) + 1);
        switch (phase)
        {
            case Phase.Disabled:
            case Phase.Idle:
                phase = enabled ? Phase.Idle : Phase.Disabled;
                if (phase == Phase.Disabled)
                {
                    events.Add(0xE8);
                }
                else if (TryTakeNote(out note))
                {
                    channel = (byte)(NoteIndex(note) + 1);
                    events.AddRange(new byte[] { 0xEF, 0x00 });
                    if (channel >= 1 && channel <= Channels && (inhibitMask >> (channel - 1) & 1) != 0)
                    {
                        phase = Phase.Reading;
                    }
                    else
                    {
                        phase = Phase.Rejected;
                        lastRejectCode = 0x02;
                        events.Add(0xED);
                        NoteOut("rejected", note);
                    }
                }
                break;
            case Phase.Reading:
                phase = Phase.Escrow;
                events.AddRange(new byte[] { 0xEF, channel });
                break;
            case Phase.Escrow:
                phase = Phase.Stacking;
                events.Add(0xCC);
                break;
            case Phase.Stacking:
                phase = Phase.Idle;
                events.AddRange(new byte[] { 0xEE, channel, 0xEB, channel });
                NoteStacked(note);
                break;
            case Phase.Returning:
                phase = Phase.Rejected;
                events.Add(0xED);
                NoteOut("returned", note);
                break;
            case Phase.Rejected:
                phase = Phase.Idle;
                events.Add(0xEC);
                break;
        }
        return events.ToArray();
    }
}
