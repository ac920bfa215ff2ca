using System.ComponentModel;
using Galdelin.Kiosk.Data.Repository.KioskToDos;
using Galdelin.Kiosk.Interfaces.Network.Clients;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Galdelin.Kiosk.Tests.Database;
using Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;
using Garvifen.BusinessObjects.KioskToDo;
using Interfaces.DB;
using Interfaces.KioskToDo;
using Interfaces.Network;
using SettingsConfig.Sections;

namespace Galdelin.Kiosk.Tests.Services;

/// <summary>
/// The to-do sync as AddKioskToDoServices registers it, behind the network gate. The server's
/// client and the network manager are put in their places here, so that the gate can be closed;
/// ServicesStartTests runs the loop from the program's start.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class ToDoTests
{
    /// <summary>
    /// The fake server returns the items whose KioskTaskId is not among the ids the request lists,
    /// and it drops whatever is sent to it.
    /// </summary>
    private sealed class ToDoServer : IKioskToDoApiClient
    {
        public Dictionary<long, KioskToDoItem> Items { get; } = [];

        public Task<List<KioskToDoItem>> GetKioskToDoItemsAsync(GetToDoRequest request, CancellationToken token = default) =>
            Task.FromResult(Items.Values.Where(i => !request.AvailiablesToDos.Contains(i.KioskTaskId)).ToList());

        public Task SentToDosAsync(UpdateToDosRequest request, CancellationToken token = default) => Task.CompletedTask;
    }

    private sealed class Network : INetworkDeviceManager
    {
        /// <summary>
        /// CheckConnectionExists answers with this flag, which serves as the gate the tests open
        /// and close.
        /// </summary>
        public bool IsConnected { get; set; } = true;
        public IEnumerable<INetworkDevice> Devices => [];
        public IEnumerable<IModemNetworkDevice> Modems => [];
        public IEnumerable<INetworkInterfaceWrapper> Interfaces => [];
        public NetworkInterfaceSetting[] CurrentSettings => [];
        public INetworkDevice CurrentInterface => null;
        public ulong CurrentInterfaceTrafficUsage => 0;
        public event EventHandler<DeviceEventArgs> DeviceAdded;
        public event EventHandler<DeviceEventArgs> DeviceRemoved;
        public event EventHandler ConnectionEstablished;
        public event EventHandler ConnectionBroken;
        public event PropertyChangedEventHandler PropertyChanged;
        public Task ConnectAsync() => Task.CompletedTask;
        public void Reorder() { }
        public Task<bool> CheckConnectionExists(CancellationToken token, bool setActiveInterface = false) => Task.FromResult(IsConnected);
        public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    private readonly ToDoServer _server = new();
    private readonly Network _network = new();

    /// <summary>
    /// The extra registrations are added through the shared builder's callback:
    /// KioskToDoRepository, and the two fakes as fixed instances that the test keeps hold of.
    /// </summary>
    private Task<ServiceProvider> BuildAsync() => ServicesDatabase.BuildAsync(services =>
    {
        services.AddSingleton<IDBToDos, KioskToDoRepository>();
        services.AddSingleton<IKioskToDoApiClient>(_server);
        services.AddSingleton<INetworkDeviceManager>(_network);
        Galdelin.Kiosk.ToDo.Bootstrap.AddKioskToDoServices(services);
    });

    [Fact]
    public async Task Without_the_network_nothing_is_asked_or_sent()
    {
        _server.Items[5] = new KioskToDoItem { KioskTaskId = 5, Message = "Замінити рулон", StatusId = 0 };
        // The gate is closed before the provider is built, with item 5 already waiting on the
        // server.
        _network.IsConnected = false;
        await using var provider = await BuildAsync();
        var sender = provider.GetRequiredService<IToDoSender>();
        var toDos = provider.GetRequiredService<IDBToDos>();

        await sender.ForceSendToDosToServerAsync();
        // With the gate closed, the forced send asks nothing and the database stays empty.
        Assert.Empty(await toDos.GetKioskToDosAsync());

        _network.IsConnected = true;
        await sender.ForceSendToDosToServerAsync();
        // Once the gate is open, the same call fetches item 5.
        Assert.Equal(5, Assert.Single(await toDos.GetKioskToDosAsync()).ToDoId);
    }

    [Fact]
    public async Task A_task_the_server_sends_again_with_its_own_status_is_not_reported_as_done_by_the_kiosk()
    {
        await using var provider = await BuildAsync();
        var toDos = provider.GetRequiredService<IDBToDos>();

        await toDos.UpsertKioskToDoAsync(new KioskToDoItem { KioskTaskId = 6, Message = "Почистити купюроприймач", StatusId = 0 });
        // The same task comes again with status 2 set by the server, and that must not put it on
        // the send list.
        await toDos.UpsertKioskToDoAsync(new KioskToDoItem { KioskTaskId = 6, Message = "Почистити купюроприймач", StatusId = 2 });

        Assert.Empty(await toDos.GetToDosToSendAsync());
    }
}
