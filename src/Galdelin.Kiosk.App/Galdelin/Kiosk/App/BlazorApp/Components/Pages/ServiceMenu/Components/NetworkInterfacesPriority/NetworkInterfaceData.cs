/*
 * Pairs a network interface with a cached display string and a selection flag for the priority
 * list.
 */
using Interfaces.Network;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.NetworkInterfacesPriority
{
    public class NetworkInterfaceData
    {
        private string _displayDataCache;

        public INetworkInterfaceWrapper NetworkInterface { get; set; }

        public string DisplayData
        {
            // A null result is not cached, so the next read tries ToString again.
            get { return _displayDataCache ??= NetworkInterface?.ToString(); }
            set { _displayDataCache = value; }
        }

        public bool IsActive { get; set; }
    }
}
