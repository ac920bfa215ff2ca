/*
 * Starts a kiosk whose device settings name a TCP card terminal, then resolves the terminal's
 * search manager, payment manager and settlement manager from the kiosk's services. The tests
 * check search, open and settlement, a search after the terminal's port changes, and a terminal
 * switched off in the settings. Each finally block switches UsePosTerminal off, since the settings
 * are shared, and stops the kiosk.
 */
using Galdelin.Kiosk.Tests.Services;
using DeviceManager.SearchManagers;
using Galdelin.Kiosk.Tests.Api;
using Interfaces.Device;
using Interfaces.PosTerminal;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Devices;

/// <summary>
/// The card terminal as the program's start registers it (AddPosDevices), with the ECR library
/// stand-in behind the drivers. Started kiosks open kiosk.db with the certificate store's key, so these
/// run in the certificate stores' collection.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class PosTerminalTests
{
    /// <summary>
    /// Address and port are strings, as the settings hold them; PosType is left empty.
    /// </summary>
    private static Task<(WebApplication, ProcessingStandIn)> StartKiosk(bool usePosTerminal, string connection, string address, string port)
        => DeviceStandIns.StartKioskAsync(settings =>
        {
            var device = settings.DeviceSettings;
            device.UsePosTerminal = usePosTerminal;
            device.PosType = "";
            device.PosConnectionType = connection;
            device.PosIpAddress = address;
            device.PosIpPort = port;
        });

    [Fact]
    public async Task A_terminal_found_over_TCP_opens_and_closes_the_day()
    {
        var (app, server) = await StartKiosk(true, "TCP_IP", "127.0.0.1", "2100");
        try
        {
            using var search = app.Services.GetRequiredService<IDeviceSearchManager<IPosTerminal>>();
            // With connection "TCP_IP" the registered search manager is the TCP/IP one.
            Assert.IsType<TcpIpDeviceSearchManager<IPosTerminal>>(search);
            Assert.True(search.Search());

            // The using block disposes the payment manager before the settlement is made.
            using (var pos = app.Services.GetRequiredService<IPosPaymentManager>())
            {
                Assert.True(pos.Open(isOpenForPayment: true));
                Assert.Equal("Ingenico", pos.GetModel());
            }

            using var settlement = app.Services.GetRequiredService<IPosSettlementManager>();
            // Settlement returns an object whose Result flag is expected to be true; the third
            // test reads ErrorMessage from the same object.
            Assert.True(settlement.Settlement(null).Result);
        }
        finally
        {
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.UsePosTerminal = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }

    [Fact]
    public async Task A_terminal_found_at_a_new_address_is_opened_there_afterwards()
    {
        var (app, server) = await StartKiosk(true, "TCP_IP", "127.0.0.1", "2100");
        try
        {
            using var search = app.Services.GetRequiredService<IDeviceSearchManager<IPosTerminal>>();
            Assert.True(search.Search());
            // The terminal moves: the search saves the new address, and the next open goes there.
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.PosIpPort = "2101";
            Assert.True(search.Search());
            // The serial is kept to show that the open below reaches the same terminal.
            var serial = search.Device.GetSerial();
            search.Close();

            // The open after Close is expected to use the port the last search saved, 2101.
            Assert.True(search.Open());
            Assert.Equal(serial, search.Device.GetSerial());
        }
        finally
        {
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.UsePosTerminal = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }

    [Fact]
    public async Task A_terminal_switched_off_in_the_settings_is_not_opened_and_settles_nothing()
    {
        var (app, server) = await StartKiosk(false, "TCP_IP", "127.0.0.1", "2100");
        try
        {
            using var search = app.Services.GetRequiredService<IDeviceSearchManager<IPosTerminal>>();
            // With UsePosTerminal off the search finds nothing, and the settlement fails with the
            // connect error checked below.
            Assert.False(search.Search());

            using var settlement = app.Services.GetRequiredService<IPosSettlementManager>();
            var result = settlement.Settlement(null);
            Assert.False(result.Result);
            Assert.Equal("Failed to connect to the POS", result.ErrorMessage);
        }
        finally
        {
            app.Services.GetRequiredService<SettingsManager>().Settings.DeviceSettings.UsePosTerminal = false;
            await DeviceStandIns.StopKioskAsync(app, server);
        }
    }
}
