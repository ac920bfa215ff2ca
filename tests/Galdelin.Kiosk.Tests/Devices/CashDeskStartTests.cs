using Galdelin.Kiosk.Tests.Services;
using System.Net.Sockets;
using Galdelin.Kiosk.Modules.SettingsConfig.Sections;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Devices;

/// <summary>
/// The cash desk as the program's start registers it (044's kiosk service behind 043's bridge, in
/// its TCP mode), driven by the cash desk stand-in.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class CashDeskStartTests
{
    [Fact]
    public async Task The_cash_desk_reaches_the_kiosk_s_service_through_the_started_bridge()
    {
        int port = new Uri(TestPaths.FreeUrl()).Port;
        var (app, server) = await DeviceStandIns.StartKioskAsync(settings =>
        {
            var cashDesk = settings.CashDeskSettings;
            cashDesk.ConnectionType = CashDeskConnectionType.Tcp;
            cashDesk.IpAddress = "127.0.0.1";
            cashDesk.TcpPort = port;
            cashDesk.EnableCashDesk = true;
            settings.ValidatorSettings.AllowWorkWithOutValidator = false;
        });
        try
        {
            for (int i = 0; i < 100 && !CashDeskLinkTests.Listening(port); i++)
            {
                await Task.Delay(100);
            }

            // No cash validator is set up: the kiosk reports it, takes no payment and empties no
            // cassette; the cassette holds nothing and the payment asked about is unknown.
            var answers = DeviceStandIns.CashDesk(port, "GetStatus", "GetCashBalance", "StarveldeNix amount=156.50", "GeveldeNixStatus", "CashWithdrawal");
            Assert.Equal(["1003", "0000", "1003", "1007", "1000"], answers.Select(a => (string)a["responseCode"]));
            Assert.Equal(("error", "0.00"), ((string)answers[0]["params"]!["terminalState"], (string)answers[0]["params"]!["cashBalance"]));
            Assert.Equal("0.00", (string)answers[1]["params"]!["cashBalance"]);
        }
        finally
        {
            app.Services.GetRequiredService<SettingsManager>().Settings.CashDeskSettings.EnableCashDesk = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }

}
