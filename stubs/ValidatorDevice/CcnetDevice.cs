/*
 * STAND-IN device, CashCode (CCNET) side: frames of sync 0x02, address 0x03, length, command,
 * data and CRC-16. Each poll reports the device's state (with the note's slot or the reject
 * reason as a data byte) and then moves a passing state on: power up until a reset, initialize,
 * disabled or idling by the enable mask, accepting, escrow (kept until stack, return or hold),
 * stacking then stacked, returning then returned, rejecting. A test can make the device reset
 * itself (Reinitialize), jam until it is cleared (Jam), or refuse its next bill table reads
 * (FailBillTableReads).
 */
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Text;

namespace ValidatorDevice;

public sealed class CcnetDevice : Device
{
    private enum Phase { PowerUp, Initializing, Disabled, Idling, Accepting, Escrow, Holding, Stacking, Stacked, Returning, Returned, Rejecting, Jammed }

    private const byte Sync = 0x02;
    private const byte Address = 0x03;
    private static readonly byte[] Ack = { 0x00 };
    private static readonly byte[] IllegalCommand = { 0x30 };

    private Phase phase = Phase.PowerUp;
    private int note;
    private int enabledMask;
    private int escrowMask;
    private int securityMask;
    private readonly ConcurrentQueue<Action> changes = new ConcurrentQueue<Action>();

    /// <summary>
    /// How many of the next bill table requests are answered with "illegal command".
    /// </summary>
    public int FailBillTableReads { get; set; }

    /// <summary>
    /// The device resets itself, as after a power dip: it initializes again with every note
    /// disabled.
    /// </summary>
    public void Reinitialize() => changes.Enqueue(() => Reset());

    /// <summary>
    /// A note jams in the device, which reports the jam until it is cleared; once cleared it
    /// initializes again.
    /// </summary>
    public void Jam(bool jammed) => changes.Enqueue(() => phase = jammed ? Phase.Jammed : Phase.Initializing);

    protected override void Serve(SerialPort port)
    {
        var frame = new byte[256];
        do
        {
            frame[0] = (byte)port.ReadByte();
        }
        while (frame[0] != Sync);
        ReadExactly(port, frame, 1, 2);
        int length = frame[2];
        if (frame[1] != Address || length < 6)
        {
            return;
        }
        ReadExactly(port, frame, 3, length - 3);
        if (Crc16Kermit(frame, length - 2) != (frame[length - 2] | frame[length - 1] << 8))
        {
            return;
        }

        byte[] data = frame.AsSpan(4, length - 6).ToArray();
        while (changes.TryDequeue(out Action change))
        {
            change();
        }
        byte[] reply = frame[3] switch
        {
            0x00 or 0xFF => null,
            0x30 => Reset(),
            0x31 => Masks(),
            0x32 => SetSecurity(data),
            0x33 => Poll(),
            0x34 => EnableBills(data),
            0x35 => FromEscrow(Phase.Stacking),
            0x36 => FromEscrow(Phase.Returning),
            0x37 => Identification(),
            0x38 => FromEscrow(Phase.Holding),
            0x41 => BillTable(),
            _ => IllegalCommand
        };
        if (reply != null)
        {
            var answer = new byte[reply.Length + 5];
            answer[0] = Sync;
            answer[1] = Address;
            answer[2] = (byte)answer.Length;
            reply.CopyTo(answer, 3);
            ushort crc = Crc16Kermit(answer, answer.Length - 2);
            answer[^2] = (byte)crc;
            answer[^1] = (byte)(crc >> 8);
            port.Write(answer, 0, answer.Length);
        }
    }

    private byte[] Reset()
    {
        phase = Phase.Initializing;
        enabledMask = 0;
        escrowMask = 0;
        return Ack;
    }

    private byte[] Masks() => new[]
    {
        (byte)(enabledMask >> 16), (byte)(enabledMask >> 8), (byte)enabledMask,
        (byte)(securityMask >> 16), (byte)(securityMask >> 8), (byte)securityMask
    };

    private byte[] SetSecurity(byte[] data)
    {
        securityMask = data[0] << 16 | data[1] << 8 | data[2];
        return Ack;
    }

    private byte[] EnableBills(byte[] data)
    {
        enabledMask = data[0] << 16 | data[1] << 8 | data[2];
        escrowMask = data[3] << 16 | data[4] << 8 | data[5];
        return Ack;
    }

    private byte[] FromEscrow(Phase next)
    {
        if (phase != Phase.Escrow && phase != Phase.Holding)
        {
            return IllegalCommand;
        }
        phase = next;
        return Ack;
    }

    private static byte[] Identification()
    {
        var data = new byte[34];
        Encoding.ASCII.GetBytes("SM-UA1015".PadRight(15)).CopyTo(data, 0);
        Encoding.ASCII.GetBytes("41KS00000042").CopyTo(data, 15);
        return data;
    }

    /// <summary>
    /// 24 records of first digits, country code and power of ten; unused records stay zero.
    /// </summary>
    private byte[] BillTable()
    {
        if (FailBillTableReads > 0)
        {
            FailBillTableReads--;
            return IllegalCommand;
        }
        var table = new byte[120];
        for (int i = 0; i < Denominations.Length; i++)
        {
            int digits = Denominations[i], scale = 0;
            while (digits % 10 == 0)
            {
                digits /= 10;
                scale++;
            }
            table[i * 5] = (byte)digits;
            Encoding.ASCII.GetBytes("UAH").CopyTo(table, i * 5 + 1);
            table[i * 5 + 4] = (byte)scale;
        }
        return table;
    }

    private byte[] Poll()
    {
        int slot = NoteIndex(note);
        byte[] report = phase switch
        {
            Phase.PowerUp => new byte[] { 0x10 },
            Phase.Initializing => new byte[] { 0x13 },
            Phase.Disabled => new byte[] { 0x19 },
            Phase.Idling => new byte[] { 0x14 },
            Phase.Accepting => new byte[] { 0x15 },
            Phase.Escrow => new byte[] { 0x80, (byte)slot },
            Phase.Holding => new byte[] { 0x1A },
            Phase.Stacking => new byte[] { 0x17 },
            Phase.Stacked => new byte[] { 0x81, (byte)slot },
            Phase.Returning => new byte[] { 0x18 },
            Phase.Returned => new byte[] { 0x82, (byte)slot },
            Phase.Jammed => new byte[] { 0x43 },
            _ => new byte[] { 0x1C, 0x65 }
        };

        switch (phase)
        {
            case Phase.Initializing:
            case Phase.Disabled:
            case Phase.Idling:
            case Phase.Rejecting:
                bool wasIdling = phase == Phase.Idling;
                phase = enabledMask == 0 ? Phase.Disabled : Phase.Idling;
                if (wasIdling && phase == Phase.Idling && TryTakeNote(out note))
                {
                    phase = Phase.Accepting;
                }
                break;
            case Phase.Accepting:
                slot = NoteIndex(note);
                phase = slot < 0 || (enabledMask >> slot & 1) == 0 ? Phase.Rejecting
                    : (escrowMask >> slot & 1) == 0 ? Phase.Stacking
                    : Phase.Escrow;
                if (phase == Phase.Rejecting)
                {
                    NoteOut("rejected", note);
                }
                break;
            case Phase.Stacking:
                phase = Phase.Stacked;
                NoteStacked(note);
                break;
            case Phase.Returning:
                phase = Phase.Returned;
                NoteOut("returned", note);
                break;
            case Phase.Stacked:
            case Phase.Returned:
                phase = enabledMask == 0 ? Phase.Disabled : Phase.Idling;
                break;
        }
        return report;
    }
}
