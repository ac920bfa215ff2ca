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
/// The service menu's to-do list as AddKioskToDoServices registers it: the to-dos come from the
/// processing server into kiosk.db, the engineer's answers go back, and only open ones are listed.
/// The server's client and the network manager are put in their places here, so that the network
/// gate can be closed; ServicesStartTests runs the loop from the program's start.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class ToDoTests
{
    private sealed class ToDoServer : IKioskToDoApiClient
    {
        public Dictionary<long, KioskToDoItem> Items { get; } = [];
        public List<ShortKioskToDoItem> Answers { get; } = [];

        public Task<List<KioskToDoItem>> GetKioskToDoItemsAsync(GetToDoRequest request, CancellationToken token = default) =>
            Task.FromResult(Items.Values.Where(i => !request.AvailiablesToDos.Contains(i.KioskTaskId)).ToList());

        public Task SentToDosAsync(UpdateToDosRequest request, CancellationToken token = default)
        {
            Answers.AddRange(request.Items);
            foreach (var answer in request.Items)
            {
                Items[answer.ToDoId].StatusId = answer.ToDoStatusId;
                Items[answer.ToDoId].UserId = answer.UserId ?? 0;
            }
            return Task.CompletedTask;
        }
    }

    private sealed class Network : INetworkDeviceManager
    {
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

    private Task<ServiceProvider> BuildAsync() => ServicesDatabase.BuildAsync(services =>
    {
        services.AddSingleton<IDBToDos, KioskToDoRepository>();
        services.AddSingleton<IKioskToDoApiClient>(_server);
        services.AddSingleton<INetworkDeviceManager>(_network);
        Galdelin.Kiosk.ToDo.Bootstrap.AddKioskToDoServices(services);
    });

    [Fact]
    public async Task To_dos_come_from_the_server_and_an_answered_one_goes_back_and_leaves_the_list()
    {
        _server.Items[5] = new KioskToDoItem { KioskTaskId = 5, Message = "Замінити рулон", StatusId = 0 };
        _server.Items[6] = new KioskToDoItem { KioskTaskId = 6, Message = "Почистити купюроприймач", StatusId = 0 };
        await using var provider = await BuildAsync();
        using var scope = provider.CreateScope();

        // The list loads itself when the service menu first asks for it.
        var manager = scope.ServiceProvider.GetRequiredService<IToDoManager>();
        for (int i = 0; i < 100 && manager.ToDoCount < 2; i++)
            await Task.Delay(50);
        Assert.Equal(["Замінити рулон", "Почистити купюроприймач"], manager.ToDoItems.OrderBy(i => i.ToDoId).Select(i => i.Message));

        ToDoItem roll = manager.ToDoItems.Single(i => i.ToDoId == 5);
        roll.ToDoStatusId = (int)ToDoStatuses.Completed;
        roll.UserId = 7;
        await provider.GetRequiredService<IDBToDos>().UpdateKioskToDoAsync(roll);
        await manager.SendToDosToServerAsync();
        await manager.UpdateToDosAsync();

        var answer = Assert.Single(_server.Answers);
        Assert.Equal((5L, (int)ToDoStatuses.Completed, 7L), (answer.ToDoId, answer.ToDoStatusId, answer.UserId.Value));
        Assert.Equal(6, Assert.Single(manager.ToDoItems).ToDoId);
        Assert.Empty(await provider.GetRequiredService<IDBToDos>().GetToDosToSendAsync());
    }

    [Fact]
    public async Task Without_the_network_nothing_is_asked_or_sent()
    {
        _server.Items[5] = new KioskToDoItem { KioskTaskId = 5, Message = "Замінити рулон", StatusId = 0 };
        _network.IsConnected = false;
        await using var provider = await BuildAsync();
        var sender = provider.GetRequiredService<IToDoSender>();
        var toDos = provider.GetRequiredService<IDBToDos>();

        await sender.ForceSendToDosToServerAsync();
        Assert.Empty(await toDos.GetKioskToDosAsync());

        _network.IsConnected = true;
        await sender.ForceSendToDosToServerAsync();
        Assert.Equal(5, Assert.Single(await toDos.GetKioskToDosAsync()).ToDoId);
    }
}
