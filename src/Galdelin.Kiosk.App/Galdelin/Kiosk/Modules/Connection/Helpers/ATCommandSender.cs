/*
 * Sends the AT commands and USSD codes a service engineer types in the service menu, and gives
 * back the modem's reply text (or why there is none) beside the success flag.
 */
using System;
using System.IO.Ports;
using Galdelin.Kiosk.Modules.Connection.Commands;
using Galdelin.Kiosk.Modules.Connection.Tools.Converter;

namespace Galdelin.Kiosk.Modules.Connection.Helpers;

public static class ATCommandSender
{
    public static bool SendCommand(SerialPort port, string command, out string response, TimeSpan timeout)
    {
        var result = ATCommand.Send(port, command, echo: true, timeout, isCommandMustBeCorrect: true);
        response = result.Response ?? $"{result.Command}: {result.Status}";
        return result.IsCorrect;
    }

    /// <summary>
    /// The code goes out as the modem's USSD encoding needs it (packed 7-bit hex with PDU), and the
    /// answer's text comes back decoded the same way; the USSD session is then closed.
    /// </summary>
    public static bool SendUSSDCommand(SerialPort port, string code, bool usePduEncoding, out string response, TimeSpan timeout)
    {
        var result = ATCommand.Send(port, string.Format("AT+CUSD=1,{0},15", usePduEncoding ? code.ToPdu() : code), echo: true, timeout, isCommandMustBeCorrect: true);
        if (!result.IsCorrect || result.Response == null)
        {
            response = result.Response ?? $"{code}: {result.Status}";
            return false;
        }

        ATCommand.Send(port, "AT+CUSD=2", echo: false, isCommandMustBeCorrect: true);
        var text = result.ResponseClearText;
        response = usePduEncoding ? text.FromPdu() : text;
        return true;
    }
}
