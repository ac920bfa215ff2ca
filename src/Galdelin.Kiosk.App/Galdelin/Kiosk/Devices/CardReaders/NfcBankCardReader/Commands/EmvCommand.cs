/*
 * The command APDUs of the EMV card read and the exchange of one command with the card. SELECT
 * by name, with the name and Lc appended by the caller, READ RECORD with record and SFI set by the
 * caller, and the application identifiers tried when the card lists none. A transmit failure is
 * an EmvOperationException with DeviceFailure. A command that expects an answer and gets 61 xx
 * (xx bytes wait, under T=0) is followed by GET RESPONSE for them.
 */
using System.Text;
using Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Models;
using PCSC;
using PCSC.Iso7816;
using PCSC.Utils;

namespace Galdelin.Kiosk.Devices.CardReaders.NfcBankCardReader.Commands;

public static class EmvCommand
{
    /// <summary>SELECT of the contact payment directory 1PAY.SYS.DDF01.</summary>
    public static readonly byte[] SelectPse = SelectByName("1PAY.SYS.DDF01");

    /// <summary>SELECT of the contactless payment directory 2PAY.SYS.DDF01.</summary>
    public static readonly byte[] SelectPpse = SelectByName("2PAY.SYS.DDF01");

    /// <summary>Header of SELECT by name; byte 4 (Lc) is set to the length of the name that follows.</summary>
    public static readonly byte[] SelectAid = [0x00, 0xA4, 0x04, 0x00, 0x00];

    /// <summary>Header of the trial SELECT of GuessAid; byte 4 (Lc) is set to the AID's length.</summary>
    public static readonly byte[] SelectAdfCommand = [0x00, 0xA4, 0x04, 0x00, 0x00];

    /// <summary>READ RECORD: byte 2 is the record number, byte 3 the SFI shifted left three bits plus 4, byte 4 Le.</summary>
    public static readonly byte[] ReadRecordCommand = [0x00, 0xB2, 0x01, 0x0C, 0x00];

    /// <summary>Visa, Visa Electron, V Pay, Mastercard, Maestro, in the order they are tried.</summary>
    public static readonly string[] CandidateAids =
    [
        "A0000000031010",
        "A0000000032010",
        "A0000000032020",
        "A0000000041010",
        "A0000000043060"
    ];

    public static ResponseApdu SendCommand(ISCardReader reader, byte[] command, IsoCase isoCase)
    {
        var error = reader.Transmit(command, out var answer);
        if (error != SCardError.Success)
        {
            throw new EmvOperationException($"Transmit {SCardHelper.StringifyError(error)}", global::Interfaces.OperationResult.DeviceFailure);
        }

        var response = new ResponseApdu(answer);
        if (isoCase is IsoCase.Case4Short or IsoCase.Case4Extended && response.SW1 == 0x61)
        {
            return SendCommand(reader, [0x00, 0xC0, 0x00, 0x00, response.SW2], IsoCase.Case2Short);
        }

        return response;
    }

    private static byte[] SelectByName(string name)
    {
        var bytes = Encoding.ASCII.GetBytes(name);
        return [0x00, 0xA4, 0x04, 0x00, (byte)bytes.Length, .. bytes, 0x00];
    }
}
