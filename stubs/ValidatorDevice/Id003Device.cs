/*
 * STAND-IN device, JCM (ID-003) side, with the command codes JcmValidator sends: frames of sync
 * 0xFC, length, code, data and CRC-16. The status request (0x80) is answered with the state and,
 * in escrow, the note code 0x61 + its place in the note table; the other commands are answered with
 * ACK (0x50), the version request (0x88) with the model text and the optional-function setting
 * (0x8F) with its echo. The host's ACK (0x47) after vend valid gets no answer and moves the note to
 * stacked. States: power up until a reset, initializing, disabled while inhibited, enabled,
 * accepting, escrow (kept until stack, return or hold), stacking, vend valid, stacked, returning,
 * rejecting.
 */
using System.IO.Ports;
using System.Text;

namespace ValidatorDevice;

public sealed class Id003Device : Device
{
    private enum Phase { PowerUp, Initializing, Disabled, Enabled, Accepting, Escrow, Holding, Stacking, VendValid, Stacked, Returning, Rejecting }

    private const byte Sync = 0xFC;
    private const byte AckStatus = 0x50;

    private Phase phase = Phase.PowerUp;
    private bool inhibited = true;
    private int note;

    protected override void Serve(SerialPort port)
    {
        var frame = new byte[256];
        do
        {
            frame[0] = (byte)port.ReadByte();
        }
        while (frame[0] != Sync);
        ReadExactly(port, frame, 1, 1);
        int length = frame[1];
        if (length < 5)
        {
            return;
        }
        ReadExactly(port, frame, 2, length - 2);
        if (Crc16Kermit(frame, length - 2) != (frame[length - 2] | frame[length - 1] << 8))
        {
            return;
        }

        byte code = frame[2];
        byte[] data = frame.AsSpan(3, length - 5).ToArray();
        byte[] reply;
        switch (code)
        {
            case 0x80:
                reply = Status();
                break;
            case 0x40:
                phase = Phase.Initializing;
                inhibited = true;
                reply = new[] { AckStatus };
                break;
            case 0x46:
                inhibited = data.Length > 0 && data[0] != 0;
                reply = new[] { AckStatus };
                break;
            case 0x41:
            case 0x42:
                reply = FromEscrow(Phase.Stacking);
                break;
            case 0x43:
                reply = FromEscrow(Phase.Returning);
                break;
            case 0x44:
                reply = FromEscrow(Phase.Holding);
                break;
            case 0x47:
                if (phase == Phase.VendValid)
                {
                    phase = Phase.Stacked;
                    NoteStacked(note);
                }
                return;
            case 0x88:
                reply = new[] { code }.Concat(Encoding.ASCII.GetBytes("UBA-10-SS ID003-05V290-32")).ToArray();
                break;
            default:
                reply = new[] { code }.Concat(data).ToArray();
                break;
        }

        var answer = new byte[reply.Length + 4];
        answer[0] = Sync;
        answer[1] = (byte)answer.Length;
        reply.CopyTo(answer, 2);
        ushort crc = Crc16Kermit(answer, answer.Length - 2);
        answer[^2] = (byte)crc;
        answer[^1] = (byte)(crc >> 8);
        port.Write(answer, 0, answer.Length);
    }

    private byte[] FromEscrow(Phase next)
    {
        if (phase == Phase.Escrow || phase == Phase.Holding)
        {
            phase = next;
        }
        return new[] { AckStatus };
    }

    private byte[] Status()
    {
        byte[] report = phase switch
        {
            Phase.PowerUp => new byte[] { 0x10 },
            Phase.Initializing => new byte[] { 0x13 },
            Phase.Disabled => new byte[] { 0x19 },
            Phase.Enabled => new byte[] { 0x14 },
            Phase.Accepting => new byte[] { 0x15 },
            Phase.Escrow => new byte[] { 0x80, (byte)(0x61 + NoteIndex(note)) },
            Phase.Holding => new byte[] { 0x1A },
            Phase.Stacking => new byte[] { 0x17 },
            Phase.VendValid => new byte[] { 0x16 },
            Phase.Stacked => new byte[] { 0x81 },
            Phase.Returning => new byte[] { 0x18 },
            _ => new byte[] { 0x1C, 0x71 }
        };

        switch (phase)
        {
            case Phase.Initializing:
            case Phase.Disabled:
            case Phase.Enabled:
            case Phase.Stacked:
            case Phase.Returning:
            case Phase.Rejecting:
                bool wasEnabled = phase == Phase.Enabled;
                phase = inhibited ? Phase.Disabled : Phase.Enabled;
                if (wasEnabled && phase == Phase.Enabled && TryTakeNote(out note))
                {
                    phase = Phase.Accepting;
                }
                break;
            case Phase.Accepting:
                if (NoteIndex(note) < 0)
                {
                    phase = Phase.Rejecting;
                    NoteOut("rejected", note);
                }
                else
                {
                    phase = Phase.Escrow;
                }
                break;
            case Phase.Stacking:
                phase = Phase.VendValid;
                break;
        }
        if (report[0] == 0x18)
        {
            NoteOut("returned", note);
        }
        return report;
    }
}
