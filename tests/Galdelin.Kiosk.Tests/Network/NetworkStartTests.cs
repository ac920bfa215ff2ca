using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Processing.Certificates.Common.Implementations;
using Galdelin.Kiosk.Tests.Api;
using Galdelin.Kiosk.Tests.Devices;
using Galdelin.Kiosk.Tests.Payments;
using Galdelin.Kiosk.Tests.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace Galdelin.Kiosk.Tests.Network;

/// <summary>
/// The network supervision as the program's start registers it (AddNetworkDeviceManager): the
/// started host runs the wrapper over the Linux manager against the host of .ci/network-host.sh,
/// pings the processing server stand-in through the integration API's ping client (which needs the
/// kiosk's certificate) and records the hour's traffic in kiosk.db.
/// </summary>
[Collection(CertificateStoreCollection.Name)]
public class NetworkStartTests : IClassFixture<NetworkHostFixture>
{
    private const int KioskId = 4712;

    [Fact]
    public async Task Started_program_supervises_the_connection_pings_the_server_and_records_the_hours_traffic()
    {
        var hour = DateTime.UtcNow;
        var (kiosk, server) = await DeviceStandIns.StartKioskAsync(kioskId: KioskId);
        try
        {
            var network = kiosk.Services.GetRequiredService<INetworkDeviceManager>();
            Assert.IsType<NetworkDeviceManagerWrapper>(network);
            Assert.Contains(network, kiosk.Services.GetServices<IHostedService>());
            Assert.Equal(["kifb0", "kifb1"], network.Devices.Select(d => d.Name).Order());
            Assert.True(network.IsConnected);

            // Connectivity: NetworkManager's state, then the server's ping route.
            await PaymentsStartTests.Until(() => network.CheckConnectionExists(CancellationToken.None), "the server answers the ping");

            // The start records the hour's traffic (UTC hour) through the traffic handler.
            await using (var context = kiosk.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                var periods = await context.KioskTraffics.Select(t => t.Period).ToListAsync();
                var period = Assert.Single(periods);
                Assert.Contains(period, new[] { hour, DateTime.UtcNow }.Select(t => new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0)));
            }

            // The server stops answering: the connection stays, the check fails.
            await server.DisposeAsync();
            Assert.True(network.IsConnected);
            Assert.False(await network.CheckConnectionExists(CancellationToken.None));
        }
        finally
        {
            await DeviceStandIns.StopKioskAsync(kiosk, server);
        }
    }
}
