using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Tests.Payments;
using Interfaces.Network.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.Network;

/// <summary>
/// The Linux network device manager against Debian's NetworkManager on the system bus (the host of
/// .ci/network-host.sh: kifb0 with metric 100, kifb1 with metric 200, both NetworkManager "generic"
/// devices, and the loopback). The settings manager writes the shared settings folder, hence the
/// "Settings" collection.
/// </summary>
[Collection("Settings")]
public class NetworkSupervisionTests : IClassFixture<NetworkHostFixture>
{
    private sealed class PingService(bool answer) : IPingService
    {
        public bool Ping() => answer;
        public Task<bool> PingAsync(CancellationToken token = default) => Task.FromResult(answer);
    }

    internal static string Routes() => NetworkHostFixture.Run("ip", "-n", "kiosknet", "route", "show", "default");

    [Fact]
    public async Task Lost_connection_is_reported_and_payments_are_disabled_after_the_timeout()
    {
        using var settings = new SettingsManager();
        settings.Settings.NetworkSettings.ConnectionTimeout = TimeSpan.FromSeconds(1);
        var mediator = new RecordingMediator();
        var manager = new LinuxNetworkDeviceManager(NullLoggerFactory.Instance, mediator, settings, new PingService(true));
        int broken = 0;
        manager.ConnectionBroken += (_, _) => broken++;
        await manager.StartAsync(CancellationToken.None);
        try
        {
            foreach (var device in manager.Devices)
                Assert.True(await device.DisconnectAsync());
            await PaymentsStartTests.Until(() => broken >= 1, "connection broken");
            Assert.NotEqual(NetworkStatus.Established, manager.Status);
            Assert.False(manager.IsConnected);
            await PaymentsStartTests.Until(() => mediator.Of<DisableReceivePayments>().Any(), "payments disabled after the timeout");

            // ConnectAsync asks every device to connect again.
            await manager.ConnectAsync();
            await PaymentsStartTests.Until(() => manager.Status == NetworkStatus.Established, "connection back");
            await PaymentsStartTests.Until(() => mediator.Of<EnableReceivePayments>().Count() == 2, "payments enabled again");
        }
        finally
        {
            await manager.StopAsync(CancellationToken.None);
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan0");
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan1");
        }
    }

    [Fact]
    public async Task Priorities_set_from_the_service_menu_order_the_default_routes()
    {
        using var settings = new SettingsManager();
        var manager = new LinuxNetworkDeviceManager(NullLoggerFactory.Instance, new RecordingMediator(), settings, new PingService(true));
        await manager.StartAsync(CancellationToken.None);
        try
        {
            // As the service menu does: the interfaces in the chosen order get priorities 0, 1. An
            // activated device has its applied connection changed in place.
            var ordered = manager.Devices.OrderByDescending(d => d.Name).ToArray();
            await Task.WhenAll(ordered.Select((device, i) => device.SetPriorityAsync(i)));
            await PaymentsStartTests.Until(() => Routes().Contains("dev kifb1 proto static metric 100"), Routes());
            Assert.Contains("dev kifb0 proto static metric 200", Routes());
        }
        finally
        {
            await manager.StopAsync(CancellationToken.None);
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan0");
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan1");
        }
    }
}
