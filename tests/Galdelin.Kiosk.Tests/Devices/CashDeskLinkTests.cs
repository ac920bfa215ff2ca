/*
 * Drives CashDeskHostedService from a SettingsManager's cash-desk settings, with RecordingService
 * behind it, and sends commands to it over TCP through DeviceStandIns.CashDesk, checking each JSON
 * answer's responseCode and params. The first test then edits the live settings (port, address,
 * enable flag) and expects the listener to move, drop and come back; the service reacts on its own
 * schedule, so the test polls with WaitFor and Listening before asserting. The second test checks
 * CashDeskLinkOptions.TryCreate alone, without a listener.
 */
using System.Net.Sockets;
using System.Text.Json.Nodes;
using CashDesk.Bridge;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using Galdelin.Kiosk.Processing.CashDeskGateway;
using Microsoft.Extensions.Logging.Abstractions;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Devices;

/// <summary>
/// The cash desk's link (044's hosted service over 043's bridge) as the kiosk's cash-desk settings
/// drive it, answered by the cash desk stand-in. The settings are the process-wide files, so these
/// run in the settings collection.
/// </summary>
[Collection("Settings")]
public class CashDeskLinkTests
{
    /// <summary>What the bridge hands on; the kiosk's own service is tested through the host.</summary>
    private sealed class RecordingService : ICashDeskService
    {
        /// <summary>
        /// Amounts passed to StarveldeNixAsync, in call order; the first test expects only 156.50
        /// here, so the zero-amount command, answered 1006, must not reach the service.
        /// </summary>
        public readonly List<decimal> Started = [];

        /// <summary>
        /// Fixed answer that the first test reads back as terminalState "ready" and cashBalance
        /// "250.00".
        /// </summary>
        public Task<TerminalStatus> GetStatusAsync(CancellationToken ct = default) => Task.FromResult(new TerminalStatus(TerminalState.Ready, 250m));

        public Task StarveldeNixAsync(Guid transactionId, decimal amount, CancellationToken ct = default)
        {
            Started.Add(amount);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The two methods below throw coded exceptions rather than returning a result.
        /// </summary>
        public Task<PaymentStatus> GeveldeNixStatusAsync(Guid transactionId, CancellationToken ct = default)
            => throw new CashDeskServiceException("1007");

        public Task<WithdrawalResult> CashWithdrawalAsync(Guid operationId, CancellationToken ct = default)
            => throw new CashDeskServiceException("1000");

        public Task<CashBalance> GetCashBalanceAsync(CancellationToken ct = default) => Task.FromResult(new CashBalance(250m));
    }

    /// <summary>
    /// A port taken from a URL that TestPaths.FreeUrl() hands out.
    /// </summary>
    private static int FreePort() => new Uri(TestPaths.FreeUrl()).Port;

    internal static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// Polls up to 100 times, 50 ms apart (about 5 s), and returns without failing on timeout;
    /// callers assert afterwards, so a timeout shows up as a failed assert.
    /// </summary>
    private static async Task WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task The_bridge_follows_the_cash_desk_settings_and_answers_the_cash_desk_over_TCP()
    {
        using var settingsManager = new SettingsManager();
        var cashDesk = settingsManager.Settings.CashDeskSettings;
        // Two ports: the first for the start, the second for the move the test makes later.
        int first = FreePort(), second = FreePort();
        cashDesk.ConnectionType = CashDeskConnectionType.Tcp;
        cashDesk.IpAddress = "127.0.0.1";
        cashDesk.TcpPort = first;
        cashDesk.EnableCashDesk = true;

        var service = new RecordingService();
        using var source = new SettingsManagerCashDeskSettingsSource(settingsManager);
        using var link = new CashDeskHostedService(source, service, NullLoggerFactory.Instance, TimeSpan.FromMilliseconds(50));
        await link.StartAsync(default);
        try
        {
            Assert.True(link.IsRunning);
            var answers = DeviceStandIns.CashDesk(first, "GetStatus", "StarveldeNix amount=156.50", "StarveldeNix amount=0", "Refund");
            // Four commands, four answers in order: 0000 for the status and the 156.50 start, 1006
            // for the zero amount and 1000 for Refund.
            Assert.Equal(["0000", "0000", "1006", "1000"], answers.Select(a => (string)a["responseCode"]));
            Assert.Equal("ready", (string)answers[0]["params"]!["terminalState"]);
            Assert.Equal("250.00", (string)answers[0]["params"]!["cashBalance"]);
            Assert.Equal([156.50m], service.Started);

            // A new port moves the bridge; a wrong address or switching the desk off takes it down.
            cashDesk.TcpPort = second;
            // Waits until the new port accepts and the old one refuses, so the assert below checks
            // that the move is complete.
            await WaitFor(() => Listening(second) && !Listening(first));
            Assert.False(Listening(first));
            Assert.Equal("0000", (string)DeviceStandIns.CashDesk(second, "GetCashBalance")[0]["responseCode"]);

            // 300 is outside an IPv4 octet's 0-255 range, so the address is invalid.
            cashDesk.IpAddress = "127.0.0.300";
            // The bridge counts as down before its listener has closed.
            await WaitFor(() => !link.IsRunning && !Listening(second));
            Assert.False(Listening(second));

            // A valid address brings the link back up; this is needed before the next step can
            // show that the enable flag alone takes it down.
            cashDesk.IpAddress = "127.0.0.1";
            await WaitFor(() => link.IsRunning);
            cashDesk.EnableCashDesk = false;
            await WaitFor(() => !link.IsRunning);
            Assert.False(link.IsRunning);
        }
        finally
        {
            // Stops the link and switches the desk off even on failure, because the settings
            // outlive this test.
            await link.StopAsync(default);
            cashDesk.EnableCashDesk = false;
        }
    }

    [Fact]
    public void The_link_options_check_the_chosen_connection_s_own_values()
    {
        // The COM port's surrounding spaces are trimmed; a COM link has no TCP listen port.
        var com = new CashDeskSettings { ConnectionType = CashDeskConnectionType.ComPort, ComPort = " COM3 ", BaudRate = 9600 };
        Assert.True(CashDeskLinkOptions.TryCreate(com, out var options, out _));
        Assert.Equal(("COM3", 9600, (int?)null), (options.PortName, options.BaudRate, options.TcpListenPort));

        // The empty ComPort is accepted, because only the chosen TCP connection's values are
        // checked; the address is trimmed too.
        var tcp = new CashDeskSettings { ConnectionType = CashDeskConnectionType.Tcp, IpAddress = " 127.0.0.1 ", TcpPort = 7000, ComPort = "" };
        Assert.True(CashDeskLinkOptions.TryCreate(tcp, out options, out _));
        Assert.Equal(("127.0.0.1", (int?)7000), (options.TcpBindAddress, options.TcpListenPort));

        // Each case must fail with a non-empty error: a blank COM port, a zero baud rate, a host
        // name where an IP address is expected, port 70000 (above 65535), and a cast value of 5 as
        // the connection type.
        foreach (var wrong in new[]
                 {
                     new CashDeskSettings { ConnectionType = CashDeskConnectionType.ComPort, ComPort = " " },
                     new CashDeskSettings { ConnectionType = CashDeskConnectionType.ComPort, ComPort = "COM3", BaudRate = 0 },
                     new CashDeskSettings { ConnectionType = CashDeskConnectionType.Tcp, IpAddress = "kiosk" },
                     new CashDeskSettings { ConnectionType = CashDeskConnectionType.Tcp, TcpPort = 70000 },
                     new CashDeskSettings { ConnectionType = (CashDeskConnectionType)5 },
                 })
        {
            Assert.False(CashDeskLinkOptions.TryCreate(wrong, out _, out var error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
