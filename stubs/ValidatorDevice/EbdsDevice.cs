/*
 * STAND-IN device, MEI side, for the MPOST Acceptor stand-in (stubs/MPOST): frames of STX 0x02,
 * length, message, ETX 0x03 and an XOR check of length and message; the low bit of the message's
 * first byte is the host's toggle, echoed in the answer. An omnibus command (0x1n) carries the
 * enabled notes and the escrow stack (0x20) or return (0x40) request and is answered with the
 * status bytes the Acceptor reads; an auxiliary query (0x6n, code in the fourth byte) is answered
 * with text, and 0x7F 0x7F 0x7F is a soft reset, answered by nothing and followed by a power-up
 * status. The note value table holds 10, 20, 50, 100, 200, 500 and 1000 UAH (value index 1 to 7).
 */
using System.IO.Ports;
using System.Text;

namespace ValidatorDevice;

public sealed class EbdsDevice : Device
{
    private enum Phase { PowerUp, Idle, Accepting, Escrow, Stacking, Stacked, Returning, Returned, Rejected }

    private static readonly int[] Values = { 10, 20, 50, 100, 200, 500, 1000 };

    private static readonly Dictionary<byte, string> Texts = new Dictionary<byte, string>
    {
        [0x05] = "4242424242",
        [0x06] = "286000000",
        [0x07] = "SC Advance",
        [0x08] = "286000001",
        [0x0A] = string.Concat(Values.Select(v => $"UAH{v:D5}")),
        [0x0E] = "1.00",
        [0x0F] = "UAH"
    };

    private Phase phase = Phase.PowerUp;
    private bool enabled;
    private int note;

    protected override void Serve(SerialPort port)
    {
        var frame = new byte[256];
        do
        {
            frame[0] = (byte)port.ReadByte();
        }
        while (frame[0] != 0x02);
        ReadExactly(port, frame, 1, 1);
        int length = frame[1];
        if (length < 5)
        {
            return;
        }
        ReadExactly(port, frame, 2, length - 2);
        byte check = 0;
        for (int i = 1; i < length - 2; i++)
        {
            check ^= frame[i];
        }
        if (frame[length - 2] != 0x03 || frame[length - 1] != check)
        {
            return;
        }

        byte[] message = frame.AsSpan(2, length - 4).ToArray();
        byte toggle = (byte)(message[0] & 0x01);
        byte[] reply;
        switch (message[0] & 0xF0)
        {
            case 0x10:
                reply = Omnibus(message, toggle);
                break;
            case 0x60 when message.Length >= 4 && message[1] == 0x7F && message[2] == 0x7F && message[3] == 0x7F:
                phase = Phase.PowerUp;
                enabled = false;
                return;
            case 0x60:
                Texts.TryGetValue(message.Length >= 4 ? message[3] : (byte)0, out string text);
                reply = new[] { (byte)(0x60 | toggle) }.Concat(Encoding.ASCII.GetBytes(text ?? "?")).ToArray();
                break;
            default:
                return;
        }

        var answer = new byte[reply.Length + 4];
        answer[0] = 0x02;
        answer[1] = (byte)answer.Length;
        reply.CopyTo(answer, 2);
        answer[^2] = 0x03;
        for (int i = 1; i < answer.Length - 2; i++)
        {
            answer[^1] ^= answer[i];
        }
        port.Write(answer, 0, answer.Length);
    }

    private byte[] Omnibus(byte[] message, byte toggle)
    {
        enabled = message.Length > 1 && message[1] != 0;
        byte operation = message.Length > 2 ? message[2] : (byte)0;
        if (phase == Phase.Escrow && (operation & 0x20) != 0)
        {
            phase = Phase.Stacking;
        }
        else if (phase == Phase.Escrow && (operation & 0x40) != 0)
        {
            phase = Phase.Returning;
        }

        int index = Array.IndexOf(Values, note) + 1;
        byte s0 = 0x01, s1 = 0x10, s2 = 0x00;
        switch (phase)
        {
            case Phase.PowerUp:
                s2 = 0x01;
                phase = Phase.Idle;
                break;
            case Phase.Idle:
                if (enabled && TryTakeNote(out note))
                {
                    phase = Phase.Accepting;
                }
                break;
            case Phase.Accepting:
                s0 = 0x02;
                phase = index >= 1 ? Phase.Escrow : Phase.Rejected;
                break;
            case Phase.Escrow:
                s0 = 0x04;
                s2 = (byte)(index << 3);
                break;
            case Phase.Stacking:
                s0 = 0x08;
                phase = Phase.Stacked;
                NoteStacked(note);
                break;
            case Phase.Stacked:
                s0 = 0x10;
                s2 = (byte)(index << 3);
                phase = Phase.Idle;
                break;
            case Phase.Returning:
                s0 = 0x20;
                phase = Phase.Returned;
                break;
            case Phase.Returned:
                s0 = 0x40;
                phase = Phase.Idle;
                NoteOut("returned", note);
                break;
            case Phase.Rejected:
                s1 |= 0x02;
                phase = Phase.Idle;
                NoteOut("rejected", note);
                break;
        }
        return new[] { (byte)(0x20 | toggle), s0, s1, s2, (byte)0x00, (byte)'A', (byte)0x01 };
    }
}
