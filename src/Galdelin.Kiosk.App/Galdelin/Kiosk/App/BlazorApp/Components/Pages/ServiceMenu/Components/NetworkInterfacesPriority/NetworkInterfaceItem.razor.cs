/*
 * Renders one network interface row and forwards clicks to the list through OnClicked. The row
 * shows as active when either the IsActive parameter or the data's own flag is set.
 */
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.Extensions;
using Interfaces.Network;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.NetworkInterfacesPriority
{
    public partial class NetworkInterfaceItem : BaseComponent
    {
        [Parameter]
        public NetworkInterfaceData Interface { get; set; }

        public INetworkInterfaceWrapper NetworkInterface => Interface?.NetworkInterface;

        [Parameter]
        public bool IsActive { get; set; }

        [Parameter]
        public EventCallback<bool> IsActiveChanged { get; set; }

        [Parameter]
        public EventCallback<NetworkInterfaceData> OnClicked { get; set; }

        /// <summary>
        /// The list only changes the data's flag, not the parameter, so the flag alone is enough to
        /// highlight a row.
        /// </summary>
        protected bool _isActive => IsActive || Interface?.IsActive is true;

        /// <summary>
        /// The mouse arguments are ignored. The callback receives the row's data object, which the
        /// list compares by reference.
        /// </summary>
        private Task OnClickAsync(MouseEventArgs args)
        {
            return OnClicked.SafeInvokeAsync(Interface);
        }
    }
}
