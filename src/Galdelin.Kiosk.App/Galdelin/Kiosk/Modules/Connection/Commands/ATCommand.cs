/*
 * One AT command sent to a modem over a serial port and its reply. The command goes out with a
 * carriage return; reply lines are read until the final result code (OK, or ERROR and its +CME or
 * +CMS forms) or the timeout. A USSD request (AT+CUSD=1,...) is answered OK first and its text
 * comes later in a +CUSD line, so its read goes on until that line. Unsolicited lines whose prefix
 * is on the shared ignore list (network registration, and the status reports AT^CURC=0 turns off)
 * are dropped. Response holds the information lines, and the error line when the modem refused
 * the command; it is null when nothing came back.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Galdelin.Kiosk.Modules.Connection.Commands;

public enum ATCommandResult
{
    /// <summary>Not sent yet, or nothing came back before the timeout.</summary>
    None,
    Ok,
    Error,
    /// <summary>Text came back, but no final result code before the timeout.</summary>
    Timeout
}

public class ATCommand
{
    private static readonly ILogger Logger = Log.ForContext<ATCommand>();
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);
    private static readonly string[] ErrorCodes = { "ERROR", "+CME ERROR", "+CMS ERROR", "COMMAND NOT SUPPORT", "NO CARRIER" };
    private static readonly HashSet<string> IgnoreList = new() { "+CREG", "^RSSI", "^MODE", "^BOOT", "^DSFLOWRPT" };

    private string _rawResponse;

    public ATCommand(string command)
    {
        Command = command;
    }

    public string Command { get; }

    public ATCommandResult Status { get; private set; }

    public string Response { get; private set; }

    public bool IsCorrect => Status == ATCommandResult.Ok;

    /// <summary>
    /// The quoted text of the reply without its quotes (the text of a +CUSD answer), or else the
    /// reply without its "+NAME: " prefix.
    /// </summary>
    public string ResponseClearText
    {
        get
        {
            if (Response == null)
            {
                return null;
            }

            var quoted = Regex.Match(Response, "\"(.*)\"", RegexOptions.Singleline);
            return quoted.Success ? quoted.Groups[1].Value : Regex.Replace(Response, @"^[+^][^:]*:\s*", string.Empty);
        }
    }

    public static void AddCommandToIgnoreList(string prefix)
    {
        lock (IgnoreList)
        {
            IgnoreList.Add(prefix);
        }
    }

    public static void DeleteCommandFromIgnoreList(string prefix)
    {
        lock (IgnoreList)
        {
            IgnoreList.Remove(prefix);
        }
    }

    public static ATCommand Send(SerialPort port, string command, bool echo, TimeSpan? timeout = null, bool isCommandMustBeCorrect = false)
    {
        var atCommand = new ATCommand(command);
        atCommand.Send(port, timeout, echo, isCommandMustBeCorrect);
        return atCommand;
    }

    /// <summary>
    /// Sends the command and reads the reply. With echo the modem repeats the command first, and
    /// that line is taken off the reply. When the command must be correct, a reply that has no
    /// final result code counts as a timeout; otherwise any text counts as an answer. True when
    /// the status is Ok.
    /// </summary>
    public bool Send(SerialPort port, TimeSpan? timeout, bool echo, bool isCommandMustBeCorrect)
    {
        var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
        var waitsForUssd = Command.StartsWith("AT+CUSD=1", StringComparison.OrdinalIgnoreCase);
        var raw = new StringBuilder();
        var lines = new List<string>();
        var pending = string.Empty;
        var echoSeen = !echo;
        var okSeen = false;
        Status = ATCommandResult.None;

        port.DiscardInBuffer();
        port.Write(Command + "\r");

        while (Status is ATCommandResult.None or ATCommandResult.Timeout)
        {
            if (port.BytesToRead == 0)
            {
                if (DateTime.UtcNow >= deadline)
                {
                    break;
                }

                Thread.Sleep(10);
                continue;
            }

            var chunk = port.ReadExisting();
            raw.Append(chunk);
            pending += chunk;
            int end;
            while (Status is ATCommandResult.None or ATCommandResult.Timeout && (end = pending.IndexOf('\n')) >= 0)
            {
                var line = pending[..end].Trim('\r', ' ');
                pending = pending[(end + 1)..];
                if (line.Length == 0 || IsIgnored(line))
                {
                    continue;
                }

                if (!echoSeen && line == Command)
                {
                    echoSeen = true;
                    continue;
                }

                if (ErrorCodes.Any(code => line.StartsWith(code, StringComparison.Ordinal)))
                {
                    lines.Add(line);
                    Status = ATCommandResult.Error;
                    continue;
                }

                if (line == "OK")
                {
                    okSeen = true;
                }
                else
                {
                    lines.Add(line);
                }

                var answered = okSeen && (!waitsForUssd || lines.Any(o => o.StartsWith("+CUSD:", StringComparison.Ordinal)));
                Status = answered ? ATCommandResult.Ok : ATCommandResult.Timeout;
            }
        }

        if (Status == ATCommandResult.Timeout && (!isCommandMustBeCorrect || okSeen))
        {
            Status = ATCommandResult.Ok;
        }

        _rawResponse = raw.ToString();
        Response = lines.Count > 0 ? string.Join(Environment.NewLine, lines) : null;
        return IsCorrect;
    }

    public void PrintDebugInfo()
    {
        Logger.Debug("{Command}: {Status}, reply: {Reply}", Command, Status, _rawResponse);
    }

    public override string ToString() => $"{Command} [{Status}]";

    private static bool IsIgnored(string line)
    {
        lock (IgnoreList)
        {
            return IgnoreList.Any(prefix => line.StartsWith(prefix, StringComparison.Ordinal));
        }
    }
}
