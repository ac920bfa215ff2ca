/*
 * Holds the mutable settings the listener reads: the serial line parameters, an optional TCP port
 * that replaces the COM port, the reconnect back-off bounds and the limits on message framing. The
 * serial loop reads the port settings and delays again on every reconnect round.
 */
using System;
using System.IO.Ports;

namespace CashDesk.Bridge;

/// <summary>
/// How the module reaches the cash desk: RS232, or TCP/IP in test mode.
/// </summary>
public sealed class SerialPortOptions
{
    /// <summary>COM port to serve.</summary>
    public string PortName { get; set; } = "COM1";

    /// <summary>
    /// Passed unchanged to the SerialPort constructor together with the data bits, stop bits and
    /// parity below.
    /// </summary>
    public int BaudRate { get; set; } = 9600;

    public int DataBits { get; set; } = 8;

    public StopBits StopBits { get; set; } = StopBits.One;

    /// <summary>
    /// Left at the enum default, Parity.None, so the default framing is 9600 baud, 8 data bits, no
    /// parity and one stop bit.
    /// </summary>
    public Parity Parity { get; set; }

    /// <summary>Bind address of the TCP test mode.</summary>
    public string TcpBindAddress { get; set; } = "127.0.0.1";

    /// <summary>If set, serve on this TCP port instead of the COM port.</summary>
    /// <remarks>
    /// Test mode only: the same bytes travel over TCP as would over a real COM port.
    /// </remarks>
    public int? TcpListenPort { get; set; }

    /// <summary>First pause before re-opening a lost port.</summary>
    public TimeSpan ReconnectMinDelay { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>Cap the backoff delay at.</summary>
    public TimeSpan ReconnectMaxDelay { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>How long a started message may take to arrive in full.</summary>
    /// <remarks>
    /// A message ends with <c>&lt;CR&gt;</c>. A message that stays on the port without the
    /// terminator is dropped, and the bytes already read are thrown away.
    /// </remarks>
    public TimeSpan MessageTimeout { get; set; } = TimeSpan.FromSeconds(2);

    /// <summary>Longest message accepted before it is dropped.</summary>
    public int MaxMessageBytes { get; set; } = 4096;
}
