/*
 * Backs one network-device tile in the service menu. It keeps a state subscription on whichever
 * device is passed in, moving it when the parameter changes to a different instance. It picks the
 * tile's background class from the manager's current interface and the device's status.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Galdelin.Kiosk.Modules.Connection.Modules.Devices;
using Interfaces.Network.Enums;
using Microsoft.AspNetCore.Components;
using System.ComponentModel;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;

public partial class NetworkDevice : BaseComponent
{
   [Inject]
   public INetworkDeviceManager NetworkDeviceManager { get; set; }

   /// <summary>
   /// Network-пристрій для відображення
   /// </summary>
   [Parameter]
   public INetworkDevice Device { get; set; }

   private INetworkDevice _deviceCurrent;
   protected override void OnParametersSet()
   {
      // Reference comparison, so the subscription only moves when a different device object
      // arrives, not on every parameter update with the same device.
      if (_deviceCurrent != Device)
      {
         if (_deviceCurrent != null)
         {
            Unsubscribe(_deviceCurrent);
         }

         _deviceCurrent = Device;
         // The cast requires the device to implement INotifyPropertyChanged; any other device
         // throws InvalidCastException here.
         SubscribeState(Device);
      }
   }

   /// <summary>
   /// Отримання CSS-класу фону для пристрою, відповідно до його статусу підключення, а також чи є поточним обраним пристроєм.
   /// </summary>
   public string GetBackground()
   {
      // With no current interface known, every tile gets "unknown-status", even a connected one.
      if (NetworkDeviceManager.CurrentInterface == null)
      {
         return "unknown-status";
      }

      // This check runs before the status switch, so the active link is highlighted whatever its
      // status.
      if (NetworkDeviceManager.CurrentInterface.Equals(Device))
      {
         return "current";
      }

      // Connected and Wireless add no class; every other status falls through to "unknown-status".
      switch (Device.Status)
      {
         case NetworkStatus.Connected:
         case NetworkStatus.Wireless:
            return string.Empty;

         default:
            return "unknown-status";
      }
   }
}
