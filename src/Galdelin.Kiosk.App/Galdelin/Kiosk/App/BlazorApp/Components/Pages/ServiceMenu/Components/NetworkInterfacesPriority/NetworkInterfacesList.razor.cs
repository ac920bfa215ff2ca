/*
 * Loads the device manager's interfaces into NetworkInterfaceData wrappers. It selects the first
 * one and publishes both the list and the selection to the parent. Loading runs in the background
 * at start and again whenever the device manager's state changes, through SubscribeState. Each
 * reload replaces the wrappers, so any earlier selection is dropped and the first interface
 * becomes current.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.Extensions;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.NetworkInterfacesPriority
{
    public partial class NetworkInterfacesList : BaseComponent
    {
        [Inject]
        public INetworkDeviceManager NetworkDeviceManager { get; set; }

        [Parameter]
        public List<NetworkInterfaceData> NetworkInterfaces { get; set; } = [];

        [Parameter]
        public NetworkInterfaceData NetworkInterface { get; set; }

        [Parameter]
        public EventCallback<NetworkInterfaceData> NetworkInterfaceChanged { get; set; }

        [Parameter]
        public EventCallback<List<NetworkInterfaceData>> NetworkInterfacesChanged { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            LoadDataBackground();

            SubscribeState(NetworkDeviceManager, LoadDataBackground);
        }

        /// <summary>
        /// If the manager is null, the list becomes empty, nothing is selected, and an empty list
        /// is still published.
        /// </summary>
        public async Task LoadData()
        {
            NetworkInterfaces = NetworkDeviceManager?.Interfaces.Select(x => new NetworkInterfaceData
            {
                NetworkInterface = x
            }).ToList() ?? [];

            var first = NetworkInterfaces.FirstOrDefault();

            if (first != null)
            {
                first.IsActive = true;

                await SetCurrent(first);
            }

            // The parent receives this same List instance. Its up and down moves therefore reorder
            // what this component renders.
            await InvokeOnUiAsync(async () =>
            {
                await NetworkInterfacesChanged.SafeInvokeAsync(NetworkInterfaces);
            });

            await InvokeOnUiAsync(StateHasChangedSafe);
        }

        /// <summary>
        /// Initialization and state notifications do not wait for the load. Callbacks and
        /// re-rendering go through InvokeOnUiAsync because the load runs on a thread-pool task.
        /// </summary>
        public void LoadDataBackground()
        {
            Task.Run(async () => { await LoadData(); });
        }

        /// <summary>
        /// Clears every other row's flag by reference before the clicked row becomes current.
        /// </summary>
        private async Task OnSelectAsync(NetworkInterfaceData args)
        {
            foreach (var data in NetworkInterfaces)
            {
                data.IsActive = ReferenceEquals(data, args);
            }

            await SetCurrent(args);
        }

        /// <summary>
        /// Raises NetworkInterfaceChanged, which feeds the parent's two-way binding of the selected
        /// interface.
        /// </summary>
        private async Task SetCurrent(NetworkInterfaceData networkInterface)
        {
            networkInterface.IsActive = true;
            NetworkInterface = networkInterface;

            await InvokeOnUiAsync(async () => { await NetworkInterfaceChanged.SafeInvokeAsync(networkInterface); });
        }
    }
}
