/*
 * Shows a tile for every network device the manager reports and rebuilds the list when devices
 * come or go. After first render it loads the list on a background task, then hooks the manager's
 * add and remove events. Each event rereads the whole Devices collection and requests a re-render
 * through the UI dispatcher.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Microsoft.AspNetCore.Components;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;

public partial class NetworkDevicesList : BaseComponent
{
   [Inject]
   public INetworkDeviceManager NetworkDeviceManager { get; set; }

   public IEnumerable<INetworkDevice> NetworkDevices { get; private set; } = Array.Empty<INetworkDevice>();

   protected override Task OnFirstRenderAsync()
   {
      // Runs on a thread-pool thread, so the first render finishes without waiting for the device
      // list.
      Task.Run(async () =>
      {
         await InitNetworkDevices();
      });

      return base.OnFirstRenderAsync();
   }

   public async Task InitNetworkDevices()
   {
      // The list is read before the events are hooked.
      UpdateNetworkDevices();
      
      SubscribeEvent<DeviceEventArgs>(h => NetworkDeviceManager.DeviceAdded += h, h => NetworkDeviceManager.DeviceAdded -= h, OnNetworkDeviceAdded, NetworkDeviceManager);
      SubscribeEvent<DeviceEventArgs>(h => NetworkDeviceManager.DeviceRemoved += h, h => NetworkDeviceManager.DeviceRemoved -= h, OnNetworkDeviceRemoved, NetworkDeviceManager);
   }

   /// <summary>
   /// The event args are ignored; adding and removing both reread the full collection.
   /// </summary>
   private void OnNetworkDeviceAdded(object? sender, DeviceEventArgs e)
   {
      UpdateNetworkDevices();
   }

   private void OnNetworkDeviceRemoved(object? sender, DeviceEventArgs e)
   {
      UpdateNetworkDevices();
   }

   private void UpdateNetworkDevices()
   {
      NetworkDevices = NetworkDeviceManager.Devices;

      // This can run from the background task or an event handler, so the re-render goes through
      // InvokeOnUiAsync.
      InvokeOnUiAsync(StateHasChangedSafe);
   }
}
