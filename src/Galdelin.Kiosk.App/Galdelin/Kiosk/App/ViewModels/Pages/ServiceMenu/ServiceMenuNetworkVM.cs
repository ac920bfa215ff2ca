/*
 * Shows the machine's network devices as a live DTO list and forwards connect, disconnect and
 * reorder commands to the device manager by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Galdelin.Kiosk.App.Infrastructure.Timeout;
using Galdelin.Kiosk.App.Models;
using Galdelin.Kiosk.App.Properties;
using Galdelin.Kiosk.Modules.Connection.Models;
using Galdelin.Kiosk.Modules.Connection.Modules;
using DotNetify;

namespace Galdelin.Kiosk.App.ViewModels.Pages.ServiceMenu;

[PublicAPI]
[Timeoutable(timeoutInSeconds: 300)]
public class ServiceMenuNetworkVM(INetworkDeviceManager networkDeviceManager, IMapper mapper)
    : ReactiveVM
{
    private readonly INetworkDeviceManager _networkDeviceManager = networkDeviceManager;
    private readonly IMapper _mapper = mapper;

    /// <summary>
    /// Any device state change or collection change republishes a complete new array.
    /// </summary>
    public ReactiveProperty<IEnumerable<NetworkDeviceDto>> Devices { get; } = new ObservableMap<IEnumerable<NetworkDevice>, IEnumerable<NetworkDeviceDto>>(
        networkDeviceManager.Devices.ObserveStates().Select(devices => devices.Select(mapper.Map<NetworkDeviceDto>).ToArray()),
        networkDeviceManager.Devices.OnDevicesCollectionChange().Select(devices => devices.Select(mapper.Map<NetworkDeviceDto>).ToArray()));

    /// <summary>
    /// An unknown id does nothing and completes at once.
    /// </summary>
    public Task OnConnectClick(string id) =>
        _networkDeviceManager.Devices.FirstOrDefault(o => o.Id == id)?.ConnectAsync() ?? Task.CompletedTask;

    public Task OnDisconnectClick(string id) =>
        _networkDeviceManager.Devices.FirstOrDefault(o => o.Id == id)?.DisconnectAsync() ?? Task.CompletedTask;

    public async Task OnPrioritizeClick(string id)
    {
        // The stable sort puts the match first and keeps the rest in order: for A, B, C and id C,
        // priorities become C=0, A=1, B=2. An unknown id renumbers all devices from 0 onward.
        var tasks = _networkDeviceManager.Devices
            .OrderByDescending(o => o.Id == id)
            .Select((device, i) => device.SetPriorityAsync(i))
            .ToArray();

        // All updates start before any is awaited, so they run concurrently.
        await Task.WhenAll(tasks);
    }
}
