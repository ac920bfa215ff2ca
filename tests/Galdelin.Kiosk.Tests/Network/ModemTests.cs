using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Galdelin.Kiosk.Processing.Mediator.Handlers;
using Galdelin.Kiosk.Processing.Mediator.Requests;
using Galdelin.Kiosk.Tests.Payments;
using Garvifen.BusinessObjects.ATCommands;
using Garvifen.BusinessObjects.Kiosk;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Network;

/// <summary>
/// Modem handling (020) through the registered facade, against Debian's ModemManager and
/// NetworkManager of .ci/network-host.sh: the modem is the stand-in of stubs/Modem, handed to
/// ModemManager as a virtual modem (Test.SetProfile); NetworkManager enables it and shows it as a
/// device. The test takes the modem away again (InhibitDevice), so that the other network tests
/// see only the two ifb links.
/// </summary>
[Collection("Settings")]
public class ModemTests : IClassFixture<NetworkHostFixture>
{
    private const string Socket = "/run/kiosk-network/kmodem0";

    private sealed class PingService : IPingService
    {
        public bool Ping() => true;
        public Task<bool> PingAsync(CancellationToken token = default) => Task.FromResult(true);
    }

    private static string ModemManagerView()
    {
        using var mmcli = Process.Start(new ProcessStartInfo("mmcli", "-m any -K") { RedirectStandardOutput = true, RedirectStandardError = true })!;
        string output = mmcli.StandardOutput.ReadToEnd();
        mmcli.WaitForExit();
        return output;
    }

    private static Process StartModem()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "Modem", "at_modem.py")))
            dir = Path.GetDirectoryName(dir)!;
        File.Delete(Socket);
        var modem = Process.Start("python3", [Path.Combine(dir, "stubs", "Modem", "at_modem.py"), Socket]);
        for (int i = 0; i < 50 && !File.Exists(Socket); i++)
            Thread.Sleep(100);
        return modem;
    }

    private static ServiceProvider Kiosk(SettingsManager settings, IMediator mediator) => new ServiceCollection()
        .AddLogging()
        .AddSingleton(mediator)
        .AddSingleton(settings)
        .AddSingleton<IPingService>(new PingService())
        .AddSingleton(DispatchProxy.Create<IUpdatesApiClient, RemoteCommandsTests.Server>())
        .AddNetworkDeviceManager()
        .BuildServiceProvider();

    private static void HandModemOver() =>
        NetworkHostFixture.Run("busctl", "--system", "call", "org.freedesktop.ModemManager1", "/org/freedesktop/ModemManager1",
            "org.freedesktop.ModemManager1.Test", "SetProfile", "ssas", "kiosk", "generic", "1", "kmodem0");

    private static async Task TakeModemAwayAsync(IHostedService hosted, Process modem)
    {
        await hosted.StopAsync(CancellationToken.None);
        modem.Kill();
        modem.WaitForExit();
        File.Delete(Socket);
        NetworkHostFixture.Run("busctl", "--system", "call", "org.freedesktop.ModemManager1", "/org/freedesktop/ModemManager1",
            "org.freedesktop.ModemManager1", "InhibitDevice", "sb", "/virtual/kiosk", "true");
        for (int i = 0; i < 50 && NetworkHostFixture.Run("nmcli", "-t", "-f", "DEVICE", "device").Contains("kmodem0"); i++)
            await Task.Delay(100);
    }

    [Fact]
    public async Task Modem_reports_its_network_and_balance_and_runs_the_servers_AT_commands()
    {
        using var modem = StartModem();
        using var settings = new SettingsManager();
        settings.Settings.NetworkSettings.NeedGetPhoneNumberFromOperator = true;
        var mediator = new RecordingMediator();
        using var provider = Kiosk(settings, mediator);
        var facade = provider.GetRequiredService<INetworkDeviceManager>();
        var hosted = Assert.Single(provider.GetServices<IHostedService>());
        try
        {
            HandModemOver();
            // ModemManager enables the modem for NetworkManager; the device starts on a registered modem.
            for (int i = 0; i < 100 && !Regex.IsMatch(ModemManagerView(), @"signal-quality\.value +: 67\s[\s\S]*operator-name +: Kiosk Mobile"); i++)
                await Task.Delay(100);
            await hosted.StartAsync(CancellationToken.None);

            // ModemManager's modem, as NetworkManager's device: its identity, SIM, operator (the SIM
            // names none, so the network's name) and signal (+CSQ 21 is 67%).
            await PaymentsStartTests.Until(() => facade.Modems.FirstOrDefault()?.OperatorName == "Kiosk Mobile", "the modem is registered");
            var device = Assert.Single(facade.Modems);
            Assert.Contains(device, facade.Devices);
            Assert.Equal("Galdelin Test Modems GT-100", device.Name);
            Assert.Equal("356938035643809", device.EMEI);
            Assert.Equal("255019876543210", device.IMSI);
            Assert.Equal(67u, device.SignalQuality);
            Assert.Equal("GsmUmts", device.Mode);

            // Balance and own number over USSD, with the operator's codes of the default profiles
            // (25501: balance *101# and *777*1#, number *161#); the operator refuses *777*1#.
            // (The start's own check and the timer's first one run side by side, and either may
            // cancel the other's USSD session: the values are awaited together.)
            await PaymentsStartTests.Until(() => device.PhoneNumber == "+380671234567" && device.Balance == "Balance 42.50 UAH", "the number and balance are asked", 60);

            // A USSD reply of the AT path (+CUSD: <status>,"<text>",<coding scheme>): the text is
            // decoded by its coding scheme, 72 (UCS2), not by the status 0.
            Assert.Equal("OK", ((ModemNetworkDevice)device).DecodeUssdResponse("+CUSD: 0,\"004F004B\",72"));

            // The server's command: three AT commands, the second one refused by the modem.
            var commands = new RunATCommands
            {
                Commands =
                [
                    new() { CommandName = "Model", Command = "AT+CGMM" },
                    new() { CommandName = "Voice", Command = "ATD+380441234567;", Timeout = 3 },
                    new() { CommandName = "Signal", Command = "AT+CSQ" },
                ],
            };
            var command = new KioskCommand { KioskCommandID = 91, RawArgs = JsonConvert.SerializeObject(commands) };
            await new RunATCommandHandler(provider, NullLogger<RunATCommandHandler>.Instance)
                .Handle(new RunATCommand(command), CancellationToken.None);

            var status = Assert.Single(mediator.Of<SendCommandStatusSafeRequest>());
            Assert.False(status.IsSuccess);
            string[] lines = status.Message.Split('\n');
            Assert.Equal(3, lines.Length);
            Assert.Equal("Model - AT+CGMM (10 sec.): GT-100", lines[0]);
            Assert.StartsWith("Voice - ATD+380441234567; (3 sec.): ", lines[1]);
            Assert.Contains("Unknown error", lines[1]);
            Assert.Equal("Signal - AT+CSQ (10 sec.): +CSQ: 21,99", lines[2]);
        }
        finally
        {
            await TakeModemAwayAsync(hosted, modem);
        }
    }

    [Fact]
    public async Task Modem_handed_over_while_the_kiosk_runs_is_added_before_its_registration()
    {
        using var modem = StartModem();
        using var settings = new SettingsManager();
        using var provider = Kiosk(settings, new RecordingMediator());
        var facade = provider.GetRequiredService<INetworkDeviceManager>();
        var hosted = Assert.Single(provider.GetServices<IHostedService>());
        try
        {
            // The kiosk runs first; NetworkManager shows the modem while ModemManager still enables it.
            await hosted.StartAsync(CancellationToken.None);
            HandModemOver();
            await PaymentsStartTests.Until(() => facade.Modems.FirstOrDefault()?.Balance == "Balance 42.50 UAH", "the modem is added and asked its balance once registered", 60);
        }
        finally
        {
            await TakeModemAwayAsync(hosted, modem);
        }
    }
}
