/*
 * Lets a technician reorder network interfaces. The child list hands over its interface list and
 * the selected item. The up and down buttons move that item inside the same list object, so the
 * child renders the new order. On disposal, each interface's Priority is rewritten to its position
 * in the list, and the order is applied and saved only if something differs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Modules.Connection.Modules;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.NetworkInterfacesPriority
{
    public partial class NetworkInterfacePriority : BaseComponent
    {
        [Inject]
        public INetworkDeviceManager NetworkDeviceManager { get; set; }

        [Inject]
        public SettingsConfig.SettingsManager SettingsManager { get; set; }

        public List<NetworkInterfaceData> NetworkInterfaces { get; set; } = [];

        public NetworkInterfaceData NetworkInterface { get; set; }

        public bool HasSelectedNetworkInterface => NetworkInterface != null;

        /// <summary>
        /// Moves the selection one place later. For example, with three items and the selection at
        /// index 0, the new index is 1, so after removal it lands after the former second item. At
        /// index 2, the new index is min(3, 2) = 2, so it stays last.
        /// </summary>
        private async Task OnDownPriorityAsync()
        {
            if (NetworkInterface == null || !NetworkInterfaces.HasItems())
            {
                return;
            }

            var currentIndex = NetworkInterfaces.IndexOf(NetworkInterface);
            var newIndex = Math.Min(currentIndex + 1, NetworkInterfaces.Count - 1);

            NetworkInterfaces.RemoveAt(currentIndex);
            NetworkInterfaces.Insert(newIndex, NetworkInterface);

            await InvokeOnUiAsync(StateHasChangedSafe);
        }

        /// <summary>
        /// The item is removed before the new index is computed. From index 2 it goes to 1. From
        /// index 0, max(-1, 0) = 0 keeps it first.
        /// </summary>
        private async Task OnUpPriorityAsync()
        {
            if (NetworkInterface == null || !NetworkInterfaces.HasItems())
            {
                return;
            }

            var currentIndex = NetworkInterfaces.IndexOf(NetworkInterface);
            NetworkInterfaces.RemoveAt(currentIndex);

            var newIndex = Math.Max(currentIndex - 1, 0);
            NetworkInterfaces.Insert(newIndex, NetworkInterface);

            await InvokeOnUiAsync(StateHasChangedSafe);
        }

        /// <summary>
        /// Given A with priority 0 and B with priority 1, moving B up gives [B, A], so B gets 0 and
        /// A gets 1. Reorder and Save then run once. If every priority already equals its index,
        /// neither of them runs.
        /// </summary>
        private void SaveNetworkDevicePriorities()
        {
            if (NetworkInterfaces != null)
            {
                var isChanged = false;

                for (int i = 0; i < NetworkInterfaces.Count; i++)
                {
                    var networkInterface = NetworkInterfaces[i];

                    if (networkInterface.NetworkInterface.Priority != i)
                    {
                        networkInterface.NetworkInterface.Priority = i;
                        isChanged = true;
                    }
                }

                if (isChanged)
                {
                    NetworkDeviceManager.Reorder();
                    SettingsManager.Save();
                }
            }
        }

        /// <summary>
        /// Priorities are saved here, so any reordering is persisted when the component is torn
        /// down, that is, when the technician leaves the screen.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SaveNetworkDevicePriorities();
        }
    }
}
