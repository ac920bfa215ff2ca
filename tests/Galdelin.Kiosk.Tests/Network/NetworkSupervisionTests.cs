using Galdelin.Kiosk.Common.Notifications;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Events;
using Galdelin.Kiosk.Data.Handlers.Objects.Requests.Kiosks;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Interfaces.Network.Enums;
using MediatR;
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
        public int Calls;
        public bool Ping() => answer;
        public Task<bool> PingAsync(CancellationToken token = default)
        {
            Interlocked.Increment(ref Calls);
            return Task.FromResult(answer);
        }
    }

    private static async Task Until(Func<bool> condition, string what)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition(), what);
    }

    internal static string Routes() => NetworkHostFixture.Run("ip", "-n", "kiosknet", "route", "show", "default");

    [Fact]
    public async Task Started_manager_registers_the_devices_and_reports_the_connection()
    {
        using var settings = new SettingsManager();
        var mediator = new RecordingMediator();
        var ping = new PingService(true);
        var manager = new LinuxNetworkDeviceManager(NullLoggerFactory.Instance, mediator, settings, ping);
        int established = 0;
        manager.ConnectionEstablished += (_, _) => established++;

        await manager.StartAsync(CancellationToken.None);
        try
        {
            // The loopback is not an allowed device type; the two ifb links are.
            Assert.Equal(["kifb0", "kifb1"], manager.Devices.Select(d => d.Name).Order());
            Assert.Contains(manager.Devices, d => d.UnicastIP?.ToString() == "10.77.0.1" && d.Gateway == "10.77.0.254");
            Assert.All(manager.Devices, d => Assert.Equal(NetworkStatus.Enabled, d.Status));
            Assert.Equal(NetworkStatus.Established, manager.Status);
            Assert.True(manager.IsConnected);
            Assert.NotNull(manager.CurrentInterface);
            Assert.Equal(2, manager.CurrentSettings.Length);
            Assert.Equal(1, established);
            await Until(() => mediator.Of<EnableReceivePayments>().Any(), "payments enabled");
            Assert.Empty(mediator.Of<DisableReceivePayments>());
            // The hour's traffic is recorded from the start.
            Assert.Single(mediator.Of<UpdateTrafficByPeriod>());

            // Connectivity: NetworkManager reports full connectivity, then the server is pinged.
            Assert.True(await manager.CheckConnectionExists(CancellationToken.None));
            Assert.Equal(1, ping.Calls);
        }
        finally
        {
            await manager.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task Connectivity_check_fails_when_the_server_does_not_answer()
    {
        using var settings = new SettingsManager();
        var manager = new LinuxNetworkDeviceManager(NullLoggerFactory.Instance, new RecordingMediator(), settings, new PingService(false));
        Assert.False(await manager.CheckConnectionExists(CancellationToken.None));
    }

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
            await Until(() => broken >= 1, "connection broken");
            Assert.NotEqual(NetworkStatus.Established, manager.Status);
            Assert.False(manager.IsConnected);
            await Until(() => mediator.Of<DisableReceivePayments>().Any(), "payments disabled after the timeout");

            // ConnectAsync asks every device to connect again.
            await manager.ConnectAsync();
            await Until(() => manager.Status == NetworkStatus.Established, "connection back");
            await Until(() => mediator.Of<EnableReceivePayments>().Count() == 2, "payments enabled again");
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
            await Until(() => Routes().Contains("dev kifb1 proto static metric 100"), Routes());
            Assert.Contains("dev kifb0 proto static metric 200", Routes());
        }
        finally
        {
            await manager.StopAsync(CancellationToken.None);
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan0");
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan1");
        }
    }

    [Fact]
    public async Task Registered_facade_publishes_the_connection_events_through_MediatR()
    {
        using var settings = new SettingsManager();
        var mediator = new RecordingMediator();
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IMediator>(mediator)
            .AddSingleton(settings)
            .AddSingleton<IPingService>(new PingService(true))
            .AddNetworkDeviceManager();
        using var provider = services.BuildServiceProvider();
        var facade = provider.GetRequiredService<INetworkDeviceManager>();
        Assert.IsType<NetworkDeviceManagerWrapper>(facade);
        var hosted = Assert.Single(provider.GetServices<IHostedService>());
        Assert.Same(facade, hosted);
        int broken = 0;
        facade.ConnectionBroken += (_, _) => broken++;

        await hosted.StartAsync(CancellationToken.None);
        try
        {
            Assert.True(facade.IsConnected);
            Assert.Single(mediator.Of<ConnectionEstablishedEvent>());
            foreach (var device in facade.Devices)
                Assert.True(await device.DisconnectAsync());
            // The wrapper publishes the event before it raises its own, to the facade's subscribers.
            await Until(() => broken >= 1, "connection broken");
            Assert.NotEmpty(mediator.Of<ConnectionBrokenEvent>());
        }
        finally
        {
            await hosted.StopAsync(CancellationToken.None);
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan0");
            NetworkHostFixture.Run("nmcli", "connection", "up", "kiosk-lan1");
        }
    }
}
